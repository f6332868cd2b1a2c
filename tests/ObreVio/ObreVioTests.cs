/*
 * Checks a file validator and its loader against files built by VendorFile, and a VisualImageFile
 * class for plain images with notes. A VendorFile file holds the cover bytes, then a binary
 * record, then the record length and the ASCII trailer "OBVF". The validator maps the record's
 * type id to a FileType, and the loader reads and rewrites the record. TempFiles supplies unique
 * temporary paths that are deleted after each test, and one-colour PNG bytes for covers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Teltario.ObreVio;
using Teltario.ThermalImageFile;
using Xunit;

namespace Tests.ObreVio
{
    public class ObreVioTests : TempFiles
    {
        /// <summary>
        /// The 250 ms part survives the round trip, because the record stores whole milliseconds.
        /// </summary>
        private static readonly DateTime Shot = new DateTime(2021, 6, 1, 12, 30, 15, 250, DateTimeKind.Utc);

        /// <summary>
        /// Writes a file in the stand-in SDK's layout: image bytes, the record, its length and "OBVF".
        /// </summary>
        private string VendorFile(int typeId, byte[] cover, string note)
        {
            // The record is written with little-endian BinaryWriter encodings in this order: an
            // int type id, a ushort, a ulong time, the GPS flag and doubles, the compass flag and
            // double, and the length-prefixed note.
            string file = TempFile(".img");
            MemoryStream record = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(record);
            writer.Write(typeId);
            writer.Write((ushort)2);
            // Ticks are 100 ns, so dividing by 10000 gives milliseconds since 1970. The cast
            // applies to Ticks before the division.
            writer.Write((ulong)(Shot - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000);
            // Flag 1 makes the loader report valid GPS, with 116.5, 39.25 and 44.0 read as
            // longitude, latitude and altitude.
            writer.Write((byte)1);
            writer.Write(116.5);
            writer.Write(39.25);
            writer.Write(44.0);
            // Flag 0 makes IsCompassValid false, while 90.0 is still reported as the direction.
            writer.Write((byte)0);
            writer.Write(90.0);
            byte[] text = Encoding.UTF8.GetBytes(note);
            // The prefix is the UTF-8 byte count, not the character count. Write(byte[]) adds no
            // prefix of its own.
            writer.Write(text.Length);
            writer.Write(text);
            // Flush pushes any buffered bytes into the memory stream before its length and
            // contents are used.
            writer.Flush();
            using (FileStream stream = File.Create(file))
            {
                stream.Write(cover, 0, cover.Length);
                record.WriteTo(stream);
                // The record length and trailer come last, so a reader can find the record from
                // the end of the file whatever the cover's size.
                stream.Write(BitConverter.GetBytes((int)record.Length), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes("OBVF"), 0, 4);
            }
            return file;
        }

        [Theory]
        [InlineData(1, FileType.RIT)]
        [InlineData(2, FileType.IRT)]
        [InlineData(3, FileType.RAW)]
        [InlineData(4, FileType.PT)]
        [InlineData(7, FileType.None)]
        public void ValidatorMapsTheVendorTypeIds(int typeId, FileType expected)
        {
            // With an empty cover, the record starts at byte 0.
            string file = VendorFile(typeId, new byte[0], "");

            Assert.Equal(expected, ObreVioValidator.Instance.IsValidFile(file));
        }

        [Fact]
        public void ValidatorRejectsAnotherFile()
        {
            // Text without the trailer yields None rather than an exception.
            string text = TempFile(".img");
            File.WriteAllText(text, "not an infrared file");

            Assert.Equal(FileType.None, ObreVioValidator.Instance.IsValidFile(text));
        }

        [Fact]
        public void LoaderReadsMetadataAndSavesAChangedNote()
        {
            string file = VendorFile(2, Png(Color.White), "first note");
            string copy = TempFile(".img");
            IThermalImageFile loader = ObreVioValidator.Instance.Create();

            Assert.True(loader.Open(file));
            Assert.True(loader.IsValid);
            Assert.Equal(FileType.IRT, loader.FileType);
            Assert.Equal(file, loader.FileName);
            Assert.Equal(Shot, loader.GetShotTime());
            GeoLocation location = loader.GetGeoLocation();
            Assert.True(location.IsGPSValid);
            Assert.False(location.IsCompassValid);
            Assert.Equal(116.5, location.Longitude);
            Assert.Equal(39.25, location.Latitude);
            Assert.Equal(44.0, location.Altitude);
            Assert.Equal(90.0, location.Direction);
            using (Bitmap cover = loader.GetCoverImage())
            {
                Assert.Equal(new Size(8, 6), cover.Size);
            }
            Assert.Equal("first note", loader.GetNoteAnnotation());
            Assert.Equal(0, loader.Markers.Count);
            Assert.Equal(0, loader.Deltas.Count);

            // "°C" takes more UTF-8 bytes than characters, so Save has to rewrite the record
            // together with its length field.
            Assert.True(loader.SetNoteAnnotation("zweite Notiz °C"));
            Assert.True(loader.IsModified);
            Assert.True(loader.Save());
            Assert.False(loader.IsModified);
            // SaveAs switches FileName to the copy, and both files are checked below.
            Assert.True(loader.SaveAs(copy));
            Assert.Equal(copy, loader.FileName);
            loader.Close();

            foreach (string saved in new[] { file, copy })
            {
                Assert.True(loader.Open(saved));
                Assert.Equal("zweite Notiz °C", loader.GetNoteAnnotation());
                Assert.Equal(FileType.IRT, loader.FileType);
                Assert.Equal(Shot, loader.GetShotTime());
                loader.Close();
            }
        }

        [Fact]
        public void VisualImageFileCreatesSavesAndReopensANote()
        {
            string file = TempFile(".img");
            VisualImageFile image = new VisualImageFile();
            DateTime before = DateTime.UtcNow.AddSeconds(-1);

            // Create accepts only IMAGE_VISIBLE, and a refused type leaves the object invalid.
            Assert.False(image.Create(file, FileType.RIT));
            Assert.False(image.IsValid);
            Assert.True(image.Create(file, FileType.IMAGE_VISIBLE));
            // Create fails while a file is already open.
            Assert.False(image.Create(TempFile(".img"), FileType.IMAGE_VISIBLE));
            Assert.Equal(FileType.IMAGE_VISIBLE, image.FileType);
            image.NoteAnnotation = "Notiz";
            Assert.True(image.IsModified);
            Assert.True(image.Save());
            Assert.False(image.IsModified);
            image.Close();

            Assert.True(image.Open(file));
            Assert.Equal(FileType.IMAGE_VISIBLE, image.FileType);
            Assert.Equal((ushort)1, image.FileVersion);
            Assert.Equal(file, image.FileName);
            Assert.Equal("Notiz", image.NoteAnnotation);
            // Create stamps the current UTC time, hence the window of one second either side.
            Assert.InRange(image.ShotTime, before, DateTime.UtcNow.AddSeconds(1));
            Assert.Null(image.CoverImage);
            Assert.False(image.GeoLocation.IsGPSValid);
            image.NoteAnnotation = "";
            string copy = TempFile(".img");
            Assert.True(image.SaveAs(copy));
            image.Close();

            Assert.True(image.Open(copy));
            Assert.Equal("", image.NoteAnnotation);
            image.Close();
        }

        [Fact]
        public void VisualImageFileOpensAPhotoWithItsCover()
        {
            string file = TempFile(".img");
            // A plain PNG opens as a visible image, with the PNG itself as the cover.
            File.WriteAllBytes(file, Png(Color.White, 5, 3));
            VisualImageFile image = new VisualImageFile();

            Assert.True(image.Open(file));
            using (Bitmap cover = image.CoverImage)
            {
                Assert.Equal(new Size(5, 3), cover.Size);
            }
            image.Close();
        }

        [Fact]
        public void MissingFilesAndClosedFilesGiveDefaults()
        {
            string missing = TempFile(".img");
            string file = VendorFile(1, new byte[0], "kept");
            IThermalImageFile loader = ObreVioValidator.Instance.Create();
            VisualImageFile image = new VisualImageFile();

            Assert.False(loader.Open(missing));
            Assert.False(image.Open(missing));
            Assert.True(loader.Open(file));
            Assert.True(image.Open(file));
            // Opening a missing file over an open one leaves the object closed.
            Assert.False(loader.Open(missing));
            Assert.False(image.Open(missing));

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.False(loader.IsValid);
            Assert.Equal(FileType.None, loader.FileType);
            Assert.Equal("", loader.FileName);
            Assert.Equal("", loader.GetNoteAnnotation());
            Assert.False(loader.SetNoteAnnotation("lost"));
            Assert.Null(loader.GetCoverImage());
            Assert.Equal(epoch, loader.GetShotTime());
            Assert.False(loader.Save());
            Assert.False(loader.SaveAs(missing));

            Assert.False(image.IsValid);
            Assert.Equal(FileType.UNKNOWN, image.FileType);
            Assert.Equal((ushort)0, image.FileVersion);
            Assert.Equal("", image.FileName);
            // Setting a note on a closed object is ignored.
            image.NoteAnnotation = "lost";
            Assert.Equal("", image.NoteAnnotation);
            Assert.Null(image.CoverImage);
            Assert.Equal(epoch, image.ShotTime);
            Assert.False(image.Save());
            Assert.False(image.SaveAs(missing));
            // SaveAs on a closed object creates no file.
            Assert.False(File.Exists(missing));

            // The failed opens and setters left the earlier file unchanged.
            Assert.True(loader.Open(file));
            Assert.Equal("kept", loader.GetNoteAnnotation());
            loader.Close();
        }
    }
}
