/*
 * Stores infrared data inside a JPEG image: the IR bytes are split into APP1 segments tagged IRST
 * and placed among the image's segments, while the picture itself is kept as CoverImage.
 * OWBJPEGFileStream parses a JPEG into a list of whole segments (marker, length and payload, with
 * everything from SOS onward as one block), checks their order, inserts IRST segments and writes
 * the list back. The SDK class never reads or writes chunk data in the file directly. InitIRData
 * joins the IRST payloads into IRData once, and GetReader and GetWriter serve that buffer through
 * memory streams. Flush copies the writer's bytes back into IRData, re-encodes CoverImage as a
 * fresh JPEG, inserts the IR segments and rewrites the file; the reader and the writer are
 * exclusive, so asking for one closes the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// IRScanner IRFileSDK
    /// </summary>
    public class JPGIRFileSDK : IRFileSDK
    {
        /// <summary>
        /// Two marker bytes of a JPEG segment; equality and hashing use both bytes and nothing
        /// else.
        /// </summary>
        public struct OWBJPEGSegment
        {
            public byte SegmentHeader1;
            public byte SegmentHeader2;

            public OWBJPEGSegment(byte segmentHeader1, byte segmentHeader2)
            {
                SegmentHeader1 = segmentHeader1;
                SegmentHeader2 = segmentHeader2;
            }

            /// <summary>
            /// Checks if left and right OWBJPEGSegment's are equal
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns>True if left.SegmentHeader1 == right.SegmentHeader1 && left.SegmentHeader2 == right.SegmentHeader2, otherwise False</returns>
            public static bool operator ==(OWBJPEGSegment left, OWBJPEGSegment right)
            {
                // Equal only when both marker bytes match, so (0xFF, 0xE1) and (0xFF, 0xE2) differ
                // even though the first bytes agree.
                if (left.SegmentHeader1 == right.SegmentHeader1 &&
                    left.SegmentHeader2 == right.SegmentHeader2)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Checks if left and right OWBJPEGSegment's are not equal
            /// </summary>
            /// <param name="left"></param>
            /// <param name="right"></param>
            /// <returns>True if left.SegmentHeader1 != right.SegmentHeader1 || left.SegmentHeader2 != right.SegmentHeader2, otherwise False</returns>
            public static bool operator !=(OWBJPEGSegment left, OWBJPEGSegment right)
            {
                // Exact negation of ==, kept consistent by testing the same two comparisons and
                // inverting the result.
                if (left.SegmentHeader1 == right.SegmentHeader1 &&
                    left.SegmentHeader2 == right.SegmentHeader2)
                {
                    return false;
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                // Null and boxed values of other types give false; a boxed OWBJPEGSegment is
                // unboxed and compared with ==.
                if (obj is OWBJPEGSegment && this == (OWBJPEGSegment)obj)
                {
                    return true;
                }
                return false;
            }

            public override int GetHashCode()
            {
                // The sum of the two byte values, since a byte hashes to itself; for SOI that is
                // 0xFF + 0xD8 = 471. Swapped pairs collide, which is allowed because equal values
                // still hash alike.
                return (SegmentHeader1.GetHashCode() + 
                        SegmentHeader2.GetHashCode());
            }

            /// <summary>
            /// Marker pair (0x00, 0x00), which none of the recognized segments uses;
            /// ConsistencyValidation starts from it to mean that no segment has been seen yet.
            /// </summary>
            public static OWBJPEGSegment Empty = new OWBJPEGSegment(0x00, 0x00);
        }

        /// <summary>
        /// One segment's marker together with its full raw bytes, including the two marker bytes
        /// and, where the segment has one, the two length bytes, so writing Data back unchanged
        /// reproduces the segment.
        /// </summary>
        public class OWBJPEGSegmentInfo
        {
            private OWBJPEGSegment _Segment;
            private byte[] _Data;

            /// <summary>
            /// New segments start with no Data, and GetIdentifier returns an empty string until
            /// Data is set.
            /// </summary>
            public OWBJPEGSegmentInfo(OWBJPEGSegment segment)
            {
                Segment = segment;
                Data = null;
            }
            public OWBJPEGSegment Segment
            {
                get
                {
                    return _Segment;
                }
                private set
                {
                    _Segment = value;
                }
            }
            public byte[] Data
            {
                get
                {
                    return _Data;
                }
                set
                {
                    _Data = value;
                }
            }
            public string GetIdentifier()
            {
                string retVal;
                // Data is laid out as marker (2 bytes), big-endian length (2 bytes) and then the
                // payload, so the identifier is the four characters at offset 4; a segment built
                // by InsertIRSTSegment yields "IRST" here. Null Data, or fewer than 8 bytes such
                // as the 2-byte SOI, returns an empty string.
                if (Data != null &&
                    Data.Length >= 0x08)
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(Data)))
                    {
                        reader.BaseStream.Seek(0x04, SeekOrigin.Begin);
                        retVal = new string(BinaryUtil.ReadChars(reader, 0x04));
                    }
                }
                else
                {
                    return string.Empty;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Holds a JPEG as an ordered list of segments in memory; the file named in the constructor
        /// is read only in Open mode and written only by Flush or Close.
        /// </summary>
        public class OWBJPEGFileStream
        {
            /// <summary>
            /// SOI - 0xFF (255), 0xD8 (216)
            /// APP0 - 0xFF (255), 0xE0 (224)
            /// APP1 - 0xFF (255), 0xE1 (225)
            /// APP2 - 0xFF (255), 0xE2 (226)
            /// APP3 - 0xFF (255), 0xE3 (227)
            /// APP4 - 0xFF (255), 0xE4 (228)
            /// APP5 - 0xFF (255), 0xE5 (229)
            /// APP6 - 0xFF (255), 0xE6 (230)
            /// APP7 - 0xFF (255), 0xE7 (231)
            /// APP8 - 0xFF (255), 0xE8 (232)
            /// APP9 - 0xFF (255), 0xE9 (233)
            /// APP10 - 0xFF (255), 0xEA (234)
            /// APP11 - 0xFF (255), 0xEB (235)
            /// APP12 - 0xFF (255), 0xEC (236)
            /// APP13 - 0xFF (255), 0xED (237)
            /// APP14 - 0xFF (255), 0xEE (238)
            /// APP15 - 0xFF (255), 0xEF (239)
            /// DQT - 0xFF (255), 0xDB (219)
            /// SOF0 - 0xFF (255), 0xC0 (192)
            /// DHT - 0xFF (255), 0xC4 (196)
            /// SOS - 0xFF (255), 0xDA (218)
            /// </summary>
            public static readonly OWBJPEGSegment SOI = new OWBJPEGSegment(0xFF, 0xD8);
            public static readonly OWBJPEGSegment APP0 = new OWBJPEGSegment(0xFF, 0xE0);
            public static readonly OWBJPEGSegment APP1 = new OWBJPEGSegment(0xFF, 0xE1);
            public static readonly OWBJPEGSegment APP2 = new OWBJPEGSegment(0xFF, 0xE2);
            public static readonly OWBJPEGSegment APP3 = new OWBJPEGSegment(0xFF, 0xE3);
            public static readonly OWBJPEGSegment APP4 = new OWBJPEGSegment(0xFF, 0xE4);
            public static readonly OWBJPEGSegment APP5 = new OWBJPEGSegment(0xFF, 0xE5);
            public static readonly OWBJPEGSegment APP6 = new OWBJPEGSegment(0xFF, 0xE6);
            public static readonly OWBJPEGSegment APP7 = new OWBJPEGSegment(0xFF, 0xE7);
            public static readonly OWBJPEGSegment APP8 = new OWBJPEGSegment(0xFF, 0xE8);
            public static readonly OWBJPEGSegment APP9 = new OWBJPEGSegment(0xFF, 0xE9);
            public static readonly OWBJPEGSegment APP10 = new OWBJPEGSegment(0xFF, 0xEA);
            public static readonly OWBJPEGSegment APP11 = new OWBJPEGSegment(0xFF, 0xEB);
            public static readonly OWBJPEGSegment APP12 = new OWBJPEGSegment(0xFF, 0xEC);
            public static readonly OWBJPEGSegment APP13 = new OWBJPEGSegment(0xFF, 0xED);
            public static readonly OWBJPEGSegment APP14 = new OWBJPEGSegment(0xFF, 0xEE);
            public static readonly OWBJPEGSegment APP15 = new OWBJPEGSegment(0xFF, 0xEF);
            public static readonly OWBJPEGSegment DQT = new OWBJPEGSegment(0xFF, 0xDB);
            public static readonly OWBJPEGSegment SOF0 = new OWBJPEGSegment(0xFF, 0xC0);
            public static readonly OWBJPEGSegment DHT = new OWBJPEGSegment(0xFF, 0xC4);
            public static readonly OWBJPEGSegment SOS = new OWBJPEGSegment(0xFF, 0xDA);

            /// <summary>
            /// IRST, IRSB or IRSI managed by AnalyzIR JPG Tag, maximun size equal to 0xFFF7 (65527)
            /// </summary>
            public const ushort MaxIRSTSegmentSize = 0xFFF7;

            private string _Name;
            private FileMode _Mode;

            /// <summary>
            /// Segments in file order; after a successful parse the first is SOI and the last is
            /// SOS, whose Data runs to the end of the stream.
            /// </summary>
            private List<OWBJPEGSegmentInfo> _Segments;

            /// <summary>
            /// Open parses the file at once and throws if it is not an accepted JPEG. Create, and
            /// any other mode, leaves the list empty for ParseJPGStream or InsertIRSTSegment to
            /// fill. The path is kept for Flush in every mode.
            /// </summary>
            public OWBJPEGFileStream(string path, FileMode mode)
            {
                Name = path;
                Mode = mode;

                Segments = new List<OWBJPEGSegmentInfo>();

                if (mode == FileMode.Create)
                {
                    // Nothing to do
                }
                else if (mode == FileMode.Open)
                {
                    // Parse Segments
                    ParseJPGStream(new FileStream(path, FileMode.Open, FileAccess.Read));
                }
            }

            public string Name
            {
                get
                {
                    return _Name;
                }
                private set
                {
                    _Name = value;
                }
            }

            public FileMode Mode
            {
                get
                {
                    return _Mode;
                }
                private set
                {
                    _Mode = value;
                }
            }

            public List<OWBJPEGSegmentInfo> Segments
            {
                get
                {
                    return _Segments;
                }
                private set
                {
                    _Segments = value;
                }
            }

            /// <summary>
            /// Checks whether given segment is a valid JPEG segment
            /// </summary>
            /// <param name="segment">Segment</param>
            /// <returns>True if Segment is JPEG valid, otherwise False</returns>
            public static bool IsValidSegment(OWBJPEGSegment segment)
            {
                // Only these 21 marker pairs are accepted; any other pair, such as a comment or
                // restart marker, makes ParseJPGStream throw.
                if (segment == SOI ||
                    segment == APP0 ||
                    segment == APP1 ||
                    segment == APP2 ||
                    segment == APP3 ||
                    segment == APP4 ||
                    segment == APP5 ||
                    segment == APP6 ||
                    segment == APP7 ||
                    segment == APP8 ||
                    segment == APP9 ||
                    segment == APP10 ||
                    segment == APP11 ||
                    segment == APP12 ||
                    segment == APP13 ||
                    segment == APP14 ||
                    segment == APP15 ||
                    segment == DQT ||
                    segment == SOF0 ||
                    segment == DHT ||
                    segment == SOS)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// IRSI location is after the SOI, APP0 and APP1 segments
            /// </summary>
            /// <returns></returns>
            private int FindIRSTSegmentIndex()
            {
                // Stays -1 when every segment is SOI, APP0 or APP1, which happens only for an
                // empty or unparsed list, because a parsed list always ends with SOS.
                int index = -1;

                for (int i = 0; i < Segments.Count; i++)
                {
                    // Scans from the start and stops at the first segment that is not SOI, APP0 or
                    // APP1; for SOI, APP0, APP1, DQT and so on, that is index 3. Existing APP1
                    // segments, IRST ones included, are passed over, so new IR segments land after
                    // them.
                    if (Segments[i].Segment != OWBJPEGFileStream.SOI &&
                        Segments[i].Segment != OWBJPEGFileStream.APP0 &&
                        Segments[i].Segment != OWBJPEGFileStream.APP1)
                    {
                        index = i;
                        break;
                    }
                }
                return index;
            }

            /// <summary>
            /// IRSI will be inserted after the SOI, APP0 and APP1 segments
            /// </summary>
            /// <returns></returns>
            public void InsertIRSTSegment(byte[] irData)
            {
                // Inserting at this position keeps the APPn markers in non-decreasing order: the
                // new APP1 segments follow SOI, APP0 and any APP1, and come before APP2 and higher
                // or before DQT, so ConsistencyValidation in Flush still passes.
                int index = FindIRSTSegmentIndex();
                int offset = 0;
                do
                {
                    OWBJPEGSegmentInfo irsSegment = new OWBJPEGSegmentInfo(APP1);
                    ushort length = OWBJPEGFileStream.MaxIRSTSegmentSize;
                    // A piece is full size unless it would run past the end of irData, in which
                    // case it takes what remains. 100000 bytes become pieces of 65527 and 34473,
                    // and exactly 65527 bytes give one piece, because the loop ends once offset
                    // reaches the length. Empty irData still produces one segment with an empty
                    // payload.
                    if (offset + OWBJPEGFileStream.MaxIRSTSegmentSize > irData.Length)
                    {
                        length = (ushort)(irData.Length - offset);
                    }
                    // 2 bytes from segment header + 2 bytes for segment length + 4 bytes segment identifier + 1 byte 0x00 Terminator = 9
                    irsSegment.Data = new byte[length + 9];
                    // The array was sized exactly, so the MemoryStream over it has a fixed size
                    // and the nine prefix bytes plus the payload fill it; that sizing assumes the
                    // identifier is written as four bytes.
                    using (BinaryWriter writer = new BinaryWriter(new MemoryStream(irsSegment.Data)))
                    {
                        BinaryUtil.Write(writer, OWBJPEGFileStream.APP1.SegmentHeader1);
                        BinaryUtil.Write(writer, OWBJPEGFileStream.APP1.SegmentHeader2);
                        // Length includes 4 bytes from segment identifier + 1 byte 0x00 Terminator + 2 bytes for segment length
                        ushort lengthSection = (ushort)(length + 7);
                        // Length is written big-endian, high byte first: a full piece of 65527
                        // bytes gives 65534, written 0xFF then 0xFE, and MaxIRSTSegmentSize is
                        // what keeps this field within 16 bits.
                        BinaryUtil.Write(writer, (byte)((lengthSection >> 0x08) & 0xFF));
                        BinaryUtil.Write(writer, (byte)(lengthSection & 0xFF));
                        BinaryUtil.Write(writer, OWBJPEGFileStream.IRSIdentifier.ToCharArray());
                        // Write byte 0x00 terminator
                        BinaryUtil.Write(writer, (byte)0x00);
                        // Copies only this piece's slice of irData, starting at offset.
                        BinaryUtil.Write(writer, irData, offset, length);
                    }
                    // Advance offset
                    offset += OWBJPEGFileStream.MaxIRSTSegmentSize;
                    Segments.Insert(index, irsSegment);
                    // Incrementing index places each later piece after the earlier one, so the
                    // pieces stay in data order; InitIRData relies on that order when it joins
                    // them.
                    ++index;
                } while (offset < irData.Length);
            }

            /// <summary>
            /// Identifier written after the APP1 length field; InitIRData compares GetIdentifier
            /// against it to find IR segments when reading a file back.
            /// </summary>
            public static readonly string IRSIdentifier = "IRST";

            /// <summary>
            /// Replaces the segment list with the segments of stream, read from position 0, so the
            /// stream must be seekable. Each marker must follow the previous segment directly; an
            /// unknown pair throws, reading stops at SOS, and the order is checked afterwards.
            /// Disposing the BinaryReader also closes stream.
            /// </summary>
            public void ParseJPGStream(Stream stream)
            {
                stream.Position = 0x00;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    Segments.Clear();
                    OWBJPEGSegment segment;
                    do
                    {
                        // Reads the marker pair at the current position, which must be the first
                        // byte after the previous segment.
                        segment = new OWBJPEGSegment(BinaryUtil.ReadByte(reader), BinaryUtil.ReadByte(reader));
                        if (OWBJPEGFileStream.IsValidSegment(segment))
                        {
                            OWBJPEGSegmentInfo segmentInfo = new OWBJPEGSegmentInfo(segment);
                            if (segment == OWBJPEGFileStream.SOI)
                            {
                                // SOI segment
                                // 2 bytes for segments header
                                reader.BaseStream.Seek(-0x02, SeekOrigin.Current);
                                // SOI has no length field, so after stepping back over the marker
                                // only its two bytes are stored.
                                segmentInfo.Data = BinaryUtil.ReadBytes(reader, 0x02);
                            }
                            else if (segment == OWBJPEGFileStream.SOS)
                            {
                                // SOS segment
                                // 2 bytes for segments header
                                reader.BaseStream.Seek(-0x02, SeekOrigin.Current);
                                // SOS is stored together with everything after it, the scan data
                                // and whatever follows to the end of the stream, because that data
                                // carries no length to follow.
                                segmentInfo.Data = BinaryUtil.ReadBytes(reader, (int)(reader.BaseStream.Length - reader.BaseStream.Position));
                            }
                            else
                            {
                                // 2 bytes for segments header + 2 bytes for segment length + Segment length
                                byte lengthHigh = BinaryUtil.ReadByte(reader);
                                ushort lengthLow = BinaryUtil.ReadByte(reader);
                                // The length is big-endian and counts its own two bytes but not
                                // the marker, so stepping back 4 and reading length + 2 captures
                                // marker, length and payload; a DQT with length 0x0043 (67) is
                                // stored as 69 bytes.
                                int length = (lengthHigh << 8) | lengthLow;
                                reader.BaseStream.Seek(-0x04, SeekOrigin.Current);
                                segmentInfo.Data = BinaryUtil.ReadBytes(reader, length + 2);
                            }
                            Segments.Add(segmentInfo);
                        }
                        else
                        {
                            // Any marker outside the IsValidSegment list ends parsing with an
                            // exception, leaving Segments partly filled.
                            throw new Exception("Invalid JPG type");
                        }
                    } while (segment != OWBJPEGFileStream.SOS);

                    // The order is checked only once the whole list is built; an out-of-order file
                    // throws here.
                    ConsistencyValidation();
                }
            }

            /// <summary>
            /// Writes all segments back to back to Name after the order check, replacing any
            /// existing file.
            /// </summary>
            public void Flush()
            {
                // Validation runs first, so nothing is written when the order is wrong.
                ConsistencyValidation();

                // FileMode.Create truncates an existing file. Each segment's Data already holds
                // its marker and length, so writing the segments in order rebuilds the complete
                // JPEG.
                using (BinaryWriter writer = new BinaryWriter(
                                                new FileStream(Name, FileMode.Create, FileAccess.Write)))
                {
                    for (int i = 0; i < Segments.Count; i++)
                    {
                        BinaryUtil.Write(writer, Segments[i].Data);
                    }
                }
            }

            public void Close()
            {
                Flush();
                Segments.Clear();
                // Close writes the file and then drops the list; Segments is null afterwards, so
                // the object cannot be used again.
                Segments = null;
            }

            /// <summary>
            /// Walks the list as a state machine keyed on the previous segment. SOI must come first
            /// and be followed by APP0; an APPn may be followed by the same or a higher APPn, or by
            /// DQT; DQT by DQT or SOF0; SOF0 by SOF0 or DHT; DHT by DHT or SOS; and nothing may
            /// follow SOS. For example, SOI, APP0, APP1, APP1, APP2, DQT, SOF0, DHT, DHT, SOS
            /// passes, while SOI, APP0, APP2, APP1 throws at APP1. An empty list passes, and so
            /// does a list that stops before SOS.
            /// </summary>
            private void ConsistencyValidation()
            {
                // Check JPEG sequence...

                // This part is taken from here: http://www.npes.org/Portals/1/BetterTechnology/Utilityman%20Jr%20Manual.pdf
                // Appendix C
                // CONVENTIONAL JPEG FORMAT

                // JPEG markers --in the order that they appear in a JPEG file (from first to last):

                // Non-segment Marker Codes (do not include the length bytes)
                // SOI Start Of Image
                // EOI End Of Image

                // Stream must be a JPEG stream, it could be:
                // SOI -> APPn (1 byte = 0x01)
                // SOI -> APPn (2 byte)
                // APPn -> APPnn -> APPnn -> DQT
                // APPnn -> APPnn -> DQT
                // APPnn -> DQT
                // DQT -> SOF0
                // SOF0 -> DHT
                // DHT -> DHT -> SOS (2 byte)
                // DHT -> SOS (2 byte)
                // SOS -> 0x00 (End Of Image)
                OWBJPEGSegment segment = OWBJPEGSegment.Empty;
                for (int i = 0; i < Segments.Count; i++)
                {
                    // Empty means no segment has been checked yet, so only SOI may come first.
                    if (segment == OWBJPEGSegment.Empty)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.SOI)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.SOI)
                    {
                        // After SOI only APP0 is accepted, so an image that starts SOI, APP1 or
                        // SOI, DQT throws.
                        if (Segments[i].Segment == OWBJPEGFileStream.APP0)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP0)
                    {
                        // APP0 is the only state that accepts every APPn; each later APPn state
                        // accepts only its own number or a higher one, plus DQT.
                        if (Segments[i].Segment == OWBJPEGFileStream.APP0 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP1 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP2 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP3 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP4 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP1)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP1 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP2 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP3 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP4 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP2)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP2 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP3 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP4 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                        
                    }
                    else if (segment == OWBJPEGFileStream.APP3)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP3 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP4 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP4)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP4 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP5)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP5 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP6)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP6 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP7)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP7 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP8)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP8 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP9)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP9 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP10)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP10 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP11)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP11 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP12)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP12 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP13)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP13 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP14)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP14 ||
                            Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.APP15)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.APP15 ||
                            Segments[i].Segment == OWBJPEGFileStream.DQT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.DQT)
                    {
                        // From DQT onward, no APPn is accepted any more.
                        if (Segments[i].Segment == OWBJPEGFileStream.DQT ||
                            Segments[i].Segment == OWBJPEGFileStream.SOF0)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.SOF0)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.SOF0 ||
                            Segments[i].Segment == OWBJPEGFileStream.DHT)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.DHT)
                    {
                        if (Segments[i].Segment == OWBJPEGFileStream.DHT ||
                            Segments[i].Segment == OWBJPEGFileStream.SOS)
                        {
                            segment = Segments[i].Segment;
                            continue;
                        }
                        else
                        {
                            throw new Exception("Invalid JPG type");
                        }
                    }
                    else if (segment == OWBJPEGFileStream.SOS)
                    {
                        // SOS must be the last segment; any segment after it throws.
                        throw new Exception("Invalid JPG type");
                    }
                }
            }
        }

        /// <summary>
        /// The picture shown for the file. Flush re-encodes it as the body of the rewritten JPEG,
        /// so it must be set whenever there are changes to save.
        /// </summary>
        private Image _CoverImage;
        
        /// <summary>
        /// IR chunk bytes joined from the file's IRST segments; null means not loaded yet, and
        /// InitIRData fills it on first use.
        /// </summary>
        private byte[] _IRData;

        #region Contructors/Destructor
        /// <summary>
        /// Both start null: Open loads the image and InitIRData loads the IR bytes.
        /// </summary>
        public JPGIRFileSDK(
            MivatiaFileCreateMode createMode):
            base(createMode)
        {
            CoverImage = null;
            IRData = null;
        }
        #endregion

        #region Properties
        public override FileType FileType
        {
            get
            {
                return FileType.JPG;
            }
        }

        public Image CoverImage
        {
            get
            {
                return this._CoverImage;
            }
            set
            {
                this._CoverImage = value;
            }
        }

        private byte[] IRData
        {
            get
            {
                return this._IRData;
            }
            set
            {
                this._IRData = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>        
        /// Open existing file
        /// </summary>        
        /// <param name="name">Name of a file.</param> 
        /// <param name="mode">File open mode.</param>
        /// <returns>True on success, false on error.</returns>
        public override bool Open(string name, FileMode mode)
        {
            CoverImage = null;
            // In Open mode the image is loaded first; any failure, such as a missing file or data
            // the image decoder rejects, returns false without calling base.Open.
            if (mode == FileMode.Open)
            {
                try
                {
                    using (FileStream stream = new FileStream(name, FileMode.Open, FileAccess.Read))
                    {
                        int length = (int)stream.Length;
                        byte[] data = new byte[length];
                        stream.Read(data, 0, length);
                        // The file is read into a byte array so the file handle closes at the end
                        // of the using block, while the image keeps its own MemoryStream, which
                        // GDI+ needs to stay open for as long as the image exists.
                        CoverImage = Image.FromStream(new MemoryStream(data));
                    }
                }
                catch
                {
                    return false;
                }
            }
            // Clearing IRData makes the next GetReader or GetWriter read the IR segments from the
            // newly named file.
            IRData = null;
            return base.Open(name, mode);
        }
        /// <summary>
        /// Close file
        /// </summary>
        public override void Close()
        {
            base.Close();
            // Both are dropped after base.Close, so nothing from this file carries over to the
            // next Open.
            CoverImage = null;
            IRData = null;
        }

        private void InitIRData()
        {
            // Runs only while IRData is null, so once loaded, even as an empty array, the file is
            // not parsed again until Open or Close clears it.
            if (this.IRData == null)
            {
                bool irSegmentPresent = false;
                // In Open mode this parses the file and throws if it is not an accepted JPEG; in
                // Create mode the list is empty and IRData becomes a zero-length array. Close is
                // not called on jpgStream, because Close would run Flush and rewrite the file.
                OWBJPEGFileStream jpgStream = new OWBJPEGFileStream(this.Name, this.FileMode);

                using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
                {
                    for (int i = 0; i < jpgStream.Segments.Count; i++)
                    {
                        // Only APP1 segments whose bytes 4 to 7 read IRST count, and their payload
                        // starts after the 9-byte prefix written by InsertIRSTSegment. Segments of
                        // 65536 and 34482 bytes give 65527 + 34473 = 100000 bytes of IR data.
                        if (jpgStream.Segments[i].Segment == OWBJPEGFileStream.APP1 &&
                            jpgStream.Segments[i].GetIdentifier() == OWBJPEGFileStream.IRSIdentifier)
                        {
                            irSegmentPresent = true;
                            // Remove JPG Header (2 bytes), Segment Len (2 bytes), Segment Identifier (4 bytes) and 1 bytes for IRST segment Terminator from Segment.Data
                            BinaryUtil.Write(writer, jpgStream.Segments[i].Data, 9, jpgStream.Segments[i].Data.Length - 9);
                        }
                        else if (irSegmentPresent == true)
                        {
                            // No more segments, the IR data segments are contiguous
                            break;
                        }
                    }
                    // Only the first contiguous run of IRST segments is joined, because the loop
                    // breaks at the first other segment after the run. The joined bytes are then
                    // copied out from the start of the memory stream.
                    writer.BaseStream.Seek(0x00, SeekOrigin.Begin);
                    this.IRData = new byte[writer.BaseStream.Length];
                    writer.BaseStream.Read(this.IRData, 0, this.IRData.Length);
                }
            }
        }

        protected override BinaryReader GetReader()
        {
            // IRData is loaded first, and the reader then wraps that array directly, so reads see
            // IRData exactly as it is at this moment.
            this.InitIRData();

            // Closing the writer discards its MemoryStream, so written bytes reach the reader only
            // after Flush or AddRotateFrame has copied them into IRData.
            if (this.Writer != null)
            {
                this.Writer.Close();
                this.Writer = null;
            }
            // A new reader is made only when none is open or its stream can no longer be read;
            // otherwise the current reader and its position are reused.
            if (this.Reader == null ||
                this.Reader.BaseStream == null ||
                this.Reader.BaseStream.CanRead == false)
            {
                this.Reader = new IRBinaryReader(new MemoryStream(this.IRData), this);
            }
            return this.Reader;
        }

        protected override BinaryWriter GetWriter()
        {
            // Note: If mode == FileMode.Open && FileAccess == FileAccess.Read, GetWriter can be called when have to save data!
            // For example, when the ultimate image of the file is changed by a Callback during open process.
            this.InitIRData();

            // Closing the reader only drops the view over IRData; IRData itself keeps its
            // contents.
            if (this.Reader != null)
            {
                this.Reader.Close();
                this.Reader = null;
            }
            if (this.Writer == null ||
                this.Writer.BaseStream == null ||
                this.Writer.BaseStream.CanWrite == false)
            {
                // The writer gets an expandable copy of IRData, so writes leave IRData unchanged
                // until Flush or AddRotateFrame copies them back. After seeding, the stream
                // position sits at the end of the copied bytes.
                MemoryStream writerStream = new MemoryStream();
                // Can write stream IR data
                writerStream.Write(this.IRData, 0, this.IRData.Length);
                this.Writer = new IRBinaryWriter(writerStream, this);
            }
            return this.Writer;
        }

        public override void AddRotateFrame(bool appended, ushort[,] values, DateTime time)
        {
            // FileLock is held for the whole update, so no other holder of the lock runs between
            // the frame write and the refresh of IRData.
            lock (this.FileLock)
            {
                base.AddRotateFrame(appended, values, time);

                // Update IRData
                base.Flush();
                // base.Flush writes the chunk data through the writer. The JPEG on disk is not
                // rewritten here; only IRData is refreshed when Modified is set.
                if (this.Modified)
                {
                    // IRData is sized to end where the outer chunk ends (ToOffset plus the header
                    // size for ToVersion plus ToSize), so any bytes the writer's stream holds past
                    // that end are left out. The IRS variant gets the same result by truncating
                    // its file.
                    IRData = new byte[this.ToOffset + BinaryChunk.GetHeaderSize(this.ToVersion) + this.ToSize];
                    BinaryWriter writer = this.GetWriter();
                    writer.BaseStream.Position = 0;
                    // Copies from position 0 of the writer's stream into the new array.
                    writer.BaseStream.Read(this.IRData, 0, this.IRData.Length);
                }
            }
        }

        public override void Flush()
        {
            // Saves only when Modified is still set after base.Flush; otherwise the JPEG on disk
            // is left untouched.
            lock (this.FileLock)
            {
                // Update IRData
                base.Flush();
                if (this.Modified)
                {
                    // This is the same refresh of IRData as in AddRotateFrame, and it must finish
                    // before the IR bytes are split into segments below.
                    IRData = new byte[this.ToOffset + BinaryChunk.GetHeaderSize(this.ToVersion) + this.ToSize];
                    BinaryWriter writer = this.GetWriter();
                    writer.BaseStream.Position = 0;
                    writer.BaseStream.Read(this.IRData, 0, this.IRData.Length);

                    // The new file is built from CoverImage alone, so the old file's IRST segments
                    // are not carried over; the fresh IRData is inserted in their place.
                    MemoryStream streamJpegNoMetaData = new MemoryStream();

                    // Convert CoverImage.Image Bitmap on a JPEG stream without AnalyzIR JPG Tags metadata
                    int quality = 100;

                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

                    ImageCodecInfo ici = null;

                    // If more than one encoder reports the image/jpeg MIME type, the last one is
                    // used.
                    foreach (ImageCodecInfo codec in codecs)
                    {
                        if (codec.MimeType == "image/jpeg")
                        {
                            ici = codec;
                        }
                    }

                    EncoderParameters ep = new EncoderParameters();
                    // The parameterless EncoderParameters constructor holds one slot, which is
                    // filled here with quality 100.
                    ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    // CoverImage must be non-null here, because Save is called on it.
                    CoverImage.Save(streamJpegNoMetaData, ici, ep);

                    // Create mode skips reading the existing file; the segments come from the
                    // freshly encoded image instead.
                    OWBJPEGFileStream jpgStream = new OWBJPEGFileStream(this.Name, FileMode.Create);
                    // ParseJPGStream rewinds the stream, checks the segment order and closes the
                    // stream when it is done.
                    jpgStream.ParseJPGStream(streamJpegNoMetaData);
                    jpgStream.InsertIRSTSegment(this.IRData);
                    // Writes the segments over Name; the file is replaced only after the order
                    // check inside Flush passes.
                    jpgStream.Flush();
                }
            }
        }
        #endregion
    }
}
