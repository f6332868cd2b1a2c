/*
 * Runs xUnit tests against the file SDK only through its validator singleton and the host
 * interfaces, on a small radiometric JPG that each test writes to a path from TempFile. MakeJpg
 * writes the file and Open loads it with a fresh loader. Add, Factory and AddDelta reach the
 * marker and delta factories by casting the opened file to the matching interface. Expected
 * temperatures come from T, which restates the count pattern and linear LUT that MakeJpg writes,
 * and Near compares them within a small tolerance. Tests that check what was saved open the same
 * path again with a second loader.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Teltario.ThermalImageFile;
using Xunit;
using FileType = Teltario.ThermalImageFile.FileType;
using ValueType = Teltario.ThermalImageFile.ValueType;

namespace Tests.AnalyzIRFileSDK
{
    /// <summary>
    /// Part 005 as a host sees it: AnalyzIRFileSDKValidator.Instance and the Teltario interfaces, on a
    /// radiometric JPG written with the SDK's own JPGIRFileSDK (IRFiles). The 8 x 6 frame holds the counts
    /// 40000 + 1000x + 100y and the factory LUT is 250 K + 0.001 K per count; with emissivity 1 and
    /// distance 0 the pixel (x, y) is 290 + x + 0.1y K.
    /// </summary>
    public class AnalysisTests : TempFiles
    {
        private const int W = 8;
        private const int H = 6;
        /// <summary>
        /// LocalParams false makes a marker follow the file's own thermal parameters, so these
        /// markers read the same values as GetValueAt. Emissivity 1 and distance 0 keep T's plain
        /// formula valid.
        /// </summary>
        private static readonly LocalThermalParams FileParams = new LocalThermalParams { LocalParams = false, Emissivity = 1f, Distance = 0f, ReflTemp = 293.15f };

        /// <summary>
        /// Example: pixel (3, 2) has count 40000 + 3000 + 200 = 43200, and the LUT gives 250 + 43.2
        /// = 293.2 K, which matches 290 + 3 + 0.2.
        /// </summary>
        private static float T(int x, int y)
        {
            return 290f + x + 0.1f * y;
        }

        /// <summary>
        /// The 0.002 K margin covers float rounding in the LUT lookup and arithmetic. It is about
        /// twice the step between neighbouring LUT entries (0.001 K).
        /// </summary>
        private static void Near(float expected, float actual)
        {
            Assert.InRange(actual, expected - 0.002f, expected + 0.002f);
        }

        private string MakeJpg()
        {
            string path = TempFile(".jpg");
            // The factory LUT starts at 250 K and adds 0.001 K per count. 40000 is the base count
            // that T's 290 K comes from: 250 + 40000 * 0.001.
            IRFiles.Create(path, W, H, IRFiles.FactoryLut(250f, 0.001f), Mivatia.AnalyzIRFileSDK.RadiationMethod.RADIATION_TYPE_SB, false, 40000);
            return path;
        }

        private static IThermalImageFile Open(string path)
        {
            // Each call makes a new loader object, so two Open calls on one path give two
            // independent views of that file.
            IThermalImageFile file = Mivatia.AnalyzIRFileSDK.AnalyzIRFileSDKValidator.Instance.Create();
            Assert.True(file.Open(path));
            return file;
        }

        /// <summary>
        /// Returns the marker with its own static type, so a test can add it and keep reading its
        /// shape-specific properties in one expression.
        /// </summary>
        private static TMarker Add<TMarker>(IThermalImageFile file, TMarker marker) where TMarker : IMarker
        {
            file.Markers.Add(marker);
            return marker;
        }

        private static IMarkerFactory Factory(IThermalImageFile file)
        {
            // The opened file object also serves as the marker factory; the cast throws
            // InvalidCastException if a loader does not implement it.
            return (IMarkerFactory)file;
        }

        private static IDelta AddDelta(IThermalImageFile file, string name, string src, ValueType srcType, string dest, ValueType destType, float destTemp)
        {
            // DestTemp only matters when the destination is not a marker; the tests pass 0 when
            // the destination is a marker and a fixed kelvin value with the destination name TRef.
            IDelta delta = ((IDeltaFactory)file).CreateDelta(name, new DeltaParams { SrcName = src, SrcValueType = srcType, DestName = dest, DestValueType = destType, DestTemp = destTemp });
            file.Deltas.Add(delta);
            return delta;
        }

        [Fact]
        public void ValidatorRecognisesRadiometricJpgAndTheLoaderOpensAndCloses()
        {
            string jpg = MakeJpg();
            string plain = TempFile(".jpg");
            // An ordinary JPEG with no radiometric data. The validator must reject it even though
            // the extension and format match.
            new Bitmap(W, H).Save(plain, ImageFormat.Jpeg);
            string text = TempFile(".txt");
            File.WriteAllText(text, "no image");
            IThermalImageFileValidator validator = Mivatia.AnalyzIRFileSDK.AnalyzIRFileSDKValidator.Instance;

            Assert.Equal("AnalyzIRFileSDK", validator.Name);
            Assert.Equal(FileType.FILE_TYPE_JPG, validator.IsValidFile(jpg));
            Assert.Equal(FileType.FILE_TYPE_NONE, validator.IsValidFile(plain));
            Assert.Equal(FileType.FILE_TYPE_NONE, validator.IsValidFile(text));

            IThermalImageFile file = validator.Create();
            // A failed Open must leave the loader invalid rather than half-loaded.
            Assert.False(file.Open(plain));
            Assert.False(file.IsValid);
            Assert.True(file.Open(jpg));
            Assert.True(file.IsValid);
            // The validator and the opened file use different enum members: FILE_TYPE_JPG for the
            // container and IRFmt for the loaded file type.
            Assert.Equal(FileType.IRFmt, file.FileType);
            Assert.Equal(jpg, file.FileName);
            // Index 0 is always the built-in global rectangle that covers the whole frame. It
            // exists before the test adds any marker.
            Assert.Equal("global", file.Markers[0].Name);
            Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(1, 1)));

            // Close drops the collections and leaves the file as it was.
            file.Close();
            Assert.False(file.IsValid);
            Assert.Equal(0, file.Markers.Count);
            Assert.True(file.Open(jpg));
            // Only the global marker comes back, because the spot added before Close was never
            // saved.
            Assert.Equal(1, file.Markers.Count);
        }

        [Fact]
        public void ThermalParamsChangeTheTemperaturesButNotALocalEmissivityMarker()
        {
            IThermalImageFile file = Open(MakeJpg());
            Assert.Equal(new Size(W, H), file.GetThermalSize());
            Near(T(3, 2), file.GetValueAt(new Point(3, 2)));
            // (W, 0) lies one column past the frame, and an out-of-range point reads as 0 instead
            // of throwing.
            Assert.Equal(0f, file.GetValueAt(new Point(W, 0)));
            // The size comes from the frame; an opened file refuses another one.
            Assert.Throws<InvalidProgramException>(() => file.SetThermalSize(new Size(4, 4)));
            IMarkerRectangle global = (IMarkerRectangle)file.Markers[0];
            Near(T(7, 5), global.Max);
            Near(T(0, 0), global.Min);
            Assert.Equal(new Point(7, 5), global.HotSpot);
            Assert.Equal(new Point(0, 0), global.ColdSpot);
            LocalThermalParams local = new LocalThermalParams { LocalParams = true, Emissivity = 0.9f, Distance = 1f, ReflTemp = 293.15f };
            // LocalParams true ties this rectangle to its own emissivity and distance, so changing
            // the file's parameters below must leave its Avg unchanged.
            IMarkerRectangle own = Add(file, Factory(file).CreateMarkerRectangle("Ar1", local, new Rectangle(1, 1, 3, 2)));
            float ownAvg = own.Avg;
            int gainChanged = 0, markerChanged = 0;
            file.GainChanged += (s, e) => gainChanged++;
            file.MarkerChanged += (s, e) => markerChanged++;

            ThermalParams tp = file.GetThermalParams();
            Assert.Equal(1f, tp.Emissivity);
            Assert.Equal(0f, tp.Distance);
            tp.Emissivity = 0.5f;
            Assert.True(file.SetThermalParams(tp));

            Assert.Equal(0.5f, file.GetThermalParams().Emissivity);
            float hot = file.GetValueAt(new Point(7, 5));
            // Lowering the file emissivity to 0.5 raises the computed temperature of the hottest
            // pixel by more than 1 K. The global marker and the auto gain must then follow that
            // new maximum.
            Assert.True(hot > T(7, 5) + 1);
            Near(hot, global.Max);
            Near(hot, file.GetGain().Max);
            Assert.Equal(ownAvg, own.Avg);
            Assert.True(gainChanged > 0);
            Assert.True(markerChanged > 0);
        }

        [Fact]
        public void GetValuesReadsARectangleAsGetValueAtReadsAPoint()
        {
            IThermalImageFile file = Open(MakeJpg());
            // The rectangle spans x 6..8 and y 4..6, but the frame ends at x 7 and y 5. Five of
            // the nine cells are out of range.
            float[] values = file.GetValues(new Rectangle(6, 4, 3, 3));

            Assert.Equal(9, values.Length);
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    // The values are row-major: index y * 3 + x. For example, index 1 is (7, 4),
                    // index 2 is (8, 4) and index 6 is (6, 6).
                    Assert.Equal(file.GetValueAt(new Point(6 + x, 4 + y)), values[y * 3 + x]);
                }
            }
            Near(T(7, 4), values[1]);
            Assert.Equal(0f, values[2]);
            Assert.Equal(0f, values[6]);

            // Local parameters get their own table, the same one a marker with them uses.
            LocalThermalParams local = new LocalThermalParams { LocalParams = true, Emissivity = 0.5f, Distance = 0f, ReflTemp = 293.15f };
            // Emissivity 0.5 with distance 0 gives this point the same kind of rise the file
            // parameters gave in the test above. The rectangle read and the spot marker with these
            // parameters must match it exactly, not just nearly.
            float localValue = file.GetValueAt(new Point(7, 5), local);
            Assert.True(localValue > T(7, 5) + 1);
            Assert.Equal(new[] { localValue }, file.GetValues(new Rectangle(7, 5, 1, 1), local));
            Assert.Equal(localValue, Add(file, Factory(file).CreateMarkerSpot("Sp1", local, new Point(7, 5))).Value);
        }

        [Fact]
        public void EachMarkerShapeMeasuresItsPixels()
        {
            IThermalImageFile file = Open(MakeJpg());
            List<string> added = new List<string>();
            file.MarkerAdded += (s, e) => added.Add(e.Marker.Name);
            // Names are suggested per kind: spots Sp, rectangles, ellipses and polygons share the
            // Ar sequence, and polylines use Li.
            Assert.Equal("Sp1", file.Markers.NextSpotName);
            Assert.Equal("Ar1", file.Markers.NextAreaName);
            Assert.Equal("Li1", file.Markers.NextPolylineName);

            IMarkerSpot spot = Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(2, 3)));
            IMarkerRectangle rect = Add(file, Factory(file).CreateMarkerRectangle("Ar1", FileParams, new Rectangle(1, 1, 3, 2)));
            IMarkerEllipse ellipse = Add(file, Factory(file).CreateMarkerEllipse("Ar2", FileParams, new Rectangle(1, 1, 4, 4)));
            IMarkerPolygon polygon = Add(file, Factory(file).CreateMarkerPolygon("Ar3", FileParams, new[] { new Point(1, 1), new Point(5, 1), new Point(5, 4), new Point(1, 4) }));
            IMarkerPolyline line = Add(file, Factory(file).CreateMarkerPolyline("Li1", FileParams, new[] { new Point(0, 0), new Point(5, 0) }));

            Assert.Equal(new[] { "Sp1", "Ar1", "Ar2", "Ar3", "Li1" }, added);
            // Six markers means the global rectangle plus the five added. That is also why Ar1
            // sits at index 2, after global and Sp1.
            Assert.Equal(6, file.Markers.Count);
            Assert.Equal(2, file.Markers.IndexOf("Ar1"));
            Assert.Equal("Sp2", file.Markers.NextSpotName);
            // Ar2 and Ar3 were taken by the ellipse and the polygon, so the shared area sequence
            // moves on to Ar4.
            Assert.Equal("Ar4", file.Markers.NextAreaName);
            Near(T(2, 3), spot.Value);
            // The mean is taken on raw counts (42150) and then looked up.
            Near(T(3, 2), rect.Max);
            Near(T(1, 1), rect.Min);
            // The 3 x 2 block covers x 1..3 and y 1..2, so the mean count is 40000 + 1000 * 2 +
            // 100 * 1.5 = 42150. The LUT turns that into 250 + 42.15 = 292.15 K.
            Near(292.15f, rect.Avg);
            Assert.Equal(new Point(3, 2), rect.HotSpot);
            Assert.Equal(new Point(1, 1), rect.ColdSpot);
            // A line along row 0 samples column 0 too.
            Near(T(5, 0), line.Max);
            Near(T(0, 0), line.Min);
            Assert.Equal(new Point(0, 0), line.ColdSpot);
            foreach (IMeasurable area in new IMeasurable[] { ellipse, polygon })
            {
                // For the ellipse and polygon, exact pixel membership is not pinned down. The
                // checks only need the extremes to agree with GetValueAt at the reported spots and
                // to lie inside the shapes' bounds.
                Near(file.GetValueAt(area.HotSpot), area.Max);
                Near(file.GetValueAt(area.ColdSpot), area.Min);
                Assert.InRange(area.Avg, area.Min, area.Max);
                Assert.True(area.Max > area.Min);
                Assert.InRange(area.HotSpot.X, 1, 4);
                Assert.InRange(area.ColdSpot.Y, 1, 4);
            }
        }

        [Fact]
        public void MarkersAreRenamedMovedAndRemovedWithTheirEvents()
        {
            IThermalImageFile file = Open(MakeJpg());
            IMarkerSpot spot = Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(1, 1)));
            List<string> events = new List<string>();
            file.MarkerRenamed += (s, e) => events.Add("renamed " + e.OldName + ">" + e.Marker.Name);
            file.MarkerChanged += (s, e) => events.Add("changed " + e.Marker.Name);
            file.MarkerRemoved += (s, e) => events.Add("removed " + e.Marker.Name);

            spot.Name = "Hot";
            // Renaming through the marker's Name property raises one MarkerRenamed event carrying
            // the old name. The collection's name lookup follows at once.
            Assert.Equal(new[] { "renamed Sp1>Hot" }, events);
            Assert.Same(spot, file.Markers["Hot"]);
            Assert.Equal(-1, file.Markers.IndexOf("Sp1"));

            spot.Point = new Point(7, 5);
            Near(T(7, 5), spot.Value);
            Assert.Contains("changed Hot", events);

            Assert.True(file.Markers.Remove("Hot"));
            Assert.Equal("removed Hot", events[events.Count - 1]);
            Assert.False(file.Markers.Remove("Hot"));
            // Looking up a missing name throws a plain Exception; xUnit checks for that exact
            // type.
            Assert.Throws<Exception>(() => file.Markers["Hot"]);

            Add(file, Factory(file).CreateMarkerRectangle("Ar1", FileParams, new Rectangle(0, 0, 2, 2)));
            Add(file, Factory(file).CreateMarkerPolyline("Li1", FileParams, new[] { new Point(0, 0), new Point(3, 3) }));
            // Clearing AllMarkers still keeps the global rectangle, as the count of 1 shows.
            file.Markers.Clear(ClearType.AllMarkers);
            Assert.Equal(1, file.Markers.Count);
            Assert.Equal("global", file.Markers[0].Name);
        }

        [Fact]
        public void DeltasFollowTheirMarkersAndAFixedTemperature()
        {
            IThermalImageFile file = Open(MakeJpg());
            IMarkerRectangle rect = Add(file, Factory(file).CreateMarkerRectangle("Ar1", FileParams, new Rectangle(1, 1, 3, 2)));
            IMarkerSpot spot = Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(6, 4)));
            List<string> events = new List<string>();
            file.DeltaAdded += (s, e) => events.Add("added " + e.Delta.Name);
            file.DeltaChanged += (s, e) => events.Add("changed " + e.Delta.Name);
            file.DeltaRemoved += (s, e) => events.Add("removed " + e.Delta.Name);
            Assert.Equal("De1", file.Deltas.NextDeltaName);

            // De1 is Sp1's max minus Ar1's min. At (6, 4) that is 296.4 - 291.1 = 5.3 K.
            IDelta d1 = AddDelta(file, "De1", "Sp1", ValueType.MaxTemp, "Ar1", ValueType.MinTemp, 0f);
            // A destination named TRef is the fixed DestTemp. So De2 is Ar1's average 292.15 K
            // minus 280 K, or 12.15 K.
            IDelta d2 = AddDelta(file, "De2", "Ar1", ValueType.AvgTemp, "TRef", ValueType.AvgTemp, 280f);
            Assert.Equal(new[] { "added De1", "added De2" }, events);
            Assert.Equal("De3", file.Deltas.NextDeltaName);
            Near(T(6, 4) - T(1, 1), d1.Value);
            Near(292.15f - 280f, d2.Value);

            spot.Point = new Point(7, 5);
            // Moving the spot to (7, 5) updates De1 without any explicit recalculation: 297.5 -
            // 291.1 = 6.4 K. It also raises DeltaChanged.
            Near(T(7, 5) - T(1, 1), d1.Value);
            Assert.Contains("changed De1", events);

            DeltaParams p = d1.DeltaParams;
            p.DestValueType = ValueType.MaxTemp;
            // The change only takes effect once the edited params are assigned back to the delta.
            // Switching the destination to Ar1's max gives 297.5 - 293.2 = 4.3 K.
            d1.DeltaParams = p;
            Near(T(7, 5) - T(3, 2), d1.Value);

            // Renaming a marker carries its deltas along.
            rect.Name = "Box";
            Assert.Equal("Box", d2.DeltaParams.SrcName);
            Assert.Equal("Box", d1.DeltaParams.DestName);
            Near(292.15f - 280f, d2.Value);

            // Removing a marker removes the deltas that measure it, once.
            events.Clear();
            Assert.True(file.Markers.Remove("Sp1"));
            // Only De1 used Sp1, and its removal is reported once. De2 refers to Box and TRef and
            // stays.
            Assert.Equal(new[] { "removed De1" }, events);
            Assert.Equal(1, file.Deltas.Count);
            Assert.Same(d2, file.Deltas["De2"]);

            Assert.True(file.Deltas.Remove("De2"));
            Assert.False(file.Deltas.Remove("De2"));
            Assert.Equal(0, file.Deltas.Count);
            Assert.Throws<Exception>(() => file.Deltas["De2"]);
        }

        [Fact]
        public void SaveKeepsMarkersAndDeltasAndSaveAsWritesAnUnchangedFile()
        {
            string path = MakeJpg();
            IThermalImageFile file = Open(path);
            LocalThermalParams local = new LocalThermalParams { LocalParams = true, Emissivity = 0.9f, Distance = 1f, ReflTemp = 293.15f };
            IMarkerRectangle rect = Add(file, Factory(file).CreateMarkerRectangle("Ar1", local, new Rectangle(1, 1, 3, 2)));
            Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(6, 4)));
            Add(file, Factory(file).CreateMarkerPolyline("Li1", FileParams, new[] { new Point(0, 0), new Point(5, 0) }));
            Add(file, Factory(file).CreateMarkerPolygon("Ar2", FileParams, new[] { new Point(1, 1), new Point(5, 1), new Point(5, 4) }));
            Add(file, Factory(file).CreateMarkerEllipse("Ar3", FileParams, new Rectangle(2, 2, 3, 3)));
            IDelta delta = AddDelta(file, "De1", "Ar1", ValueType.AvgTemp, "TRef", ValueType.AvgTemp, 280f);
            // Adding markers and deltas alone marks the file modified.
            Assert.True(file.IsModified);

            Assert.True(file.Save());
            Assert.False(file.IsModified);
            // A second Save with nothing changed returns false, so the return value tells whether
            // anything was written.
            Assert.False(file.Save());

            IThermalImageFile again = Open(path);
            // The second loader sees the global marker plus all five saved shapes, with their
            // local parameters and geometry.
            Assert.Equal(6, again.Markers.Count);
            IMarkerRectangle rect2 = (IMarkerRectangle)again.Markers["Ar1"];
            Assert.Equal(new Rectangle(1, 1, 3, 2), rect2.Rectangle);
            Assert.True(rect2.ThermalParams.LocalParams);
            Assert.Equal(0.9f, rect2.ThermalParams.Emissivity);
            // Exact equality: the reloaded local emissivity and distance must give bit-identical
            // averages.
            Assert.Equal(rect.Avg, rect2.Avg);
            Assert.Equal(new[] { new Point(0, 0), new Point(5, 0) }, ((IMarkerPolyline)again.Markers["Li1"]).Points);
            Assert.Equal(new Point(6, 4), ((IMarkerSpot)again.Markers["Sp1"]).Point);
            IDelta delta2 = again.Deltas["De1"];
            Assert.Equal("TRef", delta2.DeltaParams.DestName);
            Assert.Equal(280f, delta2.DeltaParams.DestTemp);
            Assert.Equal(delta.Value, delta2.Value);

            string copy = TempFile(".jpg");
            Assert.True(again.SaveAs(copy));
            // SaveAs retargets the loader to the new path, so later saves go to the copy.
            Assert.Equal(copy, again.FileName);
            Assert.Equal(6, Open(copy).Markers.Count);
        }

        [Fact]
        public void ImagesPalettesGainAndViewsFollowTheSettings()
        {
            IThermalImageFile file = Open(MakeJpg());
            int paletteChanged = 0, gainChanged = 0, viewChanged = 0, mappingChanged = 0;
            file.PaletteChanged += (s, e) => paletteChanged++;
            file.GainChanged += (s, e) => gainChanged++;
            file.ViewInfoChanged += (s, e) => viewChanged++;
            file.MappingInfoChanged += (s, e) => mappingChanged++;

            Bitmap ir = file.GetThermalImage();
            Assert.Equal(new Size(W, H), ir.Size);
            Assert.NotEqual(ir.GetPixel(0, 0), ir.GetPixel(7, 5));
            Assert.Equal(new Size(1, 256), file.GetPaletteImage().Size);
            // The test expects the visual image that MakeJpg's file carries to be blue at this
            // pixel. Isotherm below relies on that colour.
            Assert.Equal(Color.Blue.ToArgb(), file.GetVisualImage().GetPixel(3, 3).ToArgb());
            Assert.Equal(new Size(W, H), file.GetCoverImage().Size);
            Assert.Equal(1, file.GetPalette().RefNo);
            Assert.Equal(256, file.GetPalette().Colors.Length);

            List<PresetPalette> presets = ((IPaletteCreator)file).GetPresetPalettes();
            // Presets are listed in RefNo order starting at 1, so index 1 holds RefNo 2, the grey
            // palette.
            Assert.Equal(16, presets.Count);
            Assert.Equal(2, presets[1].RefNo);
            Assert.Equal("Grey", presets[1].Name);
            Assert.Equal(new Size(1, 256), ((IPaletteCreator)file).GetPresetPaletteImage(2).Size);

            Assert.True(file.SetPalette(new Palette { RefNo = 2, Inverted = true }));
            Assert.Equal(2, file.GetPalette().RefNo);
            Assert.True(file.GetPalette().Inverted);
            Assert.True(paletteChanged > 0);
            ir = file.GetThermalImage();
            Color mid = ir.GetPixel(3, 2);
            Assert.True(mid.R == mid.G && mid.G == mid.B);
            // Inverted grey maps hotter to darker. So the 297.5 K corner has a lower red value
            // than the 290 K corner.
            Assert.True(ir.GetPixel(7, 5).R < ir.GetPixel(0, 0).R);

            Gain gain = file.GetGain();
            Assert.Equal(GainMode.Auto, gain.Mode);
            Near(T(7, 5), gain.Max);
            Near(T(0, 0), gain.Min);
            Assert.True(file.SetGain(new Gain { Mode = GainMode.Manual, Max = 296f, Min = 292f }));
            gain = file.GetGain();
            Assert.Equal(GainMode.Manual, gain.Mode);
            Assert.Equal(296f, gain.Max);
            Assert.Equal(292f, gain.Min);
            Assert.True(gainChanged > 0);
            ir = file.GetThermalImage();
            // With a manual range of 292..296 K, pixels (7, 5) = 297.5 and (6, 5) = 296.5 both
            // clamp to the top colour. Pixels (0, 0) = 290 and (1, 0) = 291 both clamp to the
            // bottom, while (4, 0) = 294 lies inside the range.
            Assert.Equal(ir.GetPixel(7, 5), ir.GetPixel(6, 5));
            Assert.Equal(ir.GetPixel(0, 0), ir.GetPixel(1, 0));
            Assert.NotEqual(ir.GetPixel(0, 0), ir.GetPixel(4, 0));
            file.SetGain(new Gain { Mode = GainMode.Manual, Max = 293f, Min = 292.5f });
            // A manual span narrower than 2 K is widened when stored; here 0.5 K requested becomes
            // at least about 2 K.
            Assert.True(file.GetGain().Max - file.GetGain().Min >= 1.999f);
            file.SetGain(new Gain { Mode = GainMode.Auto });
            Near(T(7, 5), file.GetGain().Max);

            // Isotherm: pixels outside Min..Max show the visual image.
            Color plain = file.GetThermalImage().GetPixel(3, 0);
            Assert.True(file.SetViewInfo(new ViewInfo { Type = ViewType.Isotherm, Max = 295f, Min = 292f }));
            Assert.Equal(ViewType.Isotherm, file.GetViewInfo().Type);
            Assert.True(viewChanged > 0);
            // The range is kelvin whatever unit the host shows temperatures in.
            Mivatia.AnalyzIRFileSDK.TemperatureFormatInfo shown = Mivatia.AnalyzIRFileSDK.TemperatureFormatInfo.CurrentInfo;
            // CurrentInfo is shared static state, so the finally block restores it. Otherwise
            // later tests would run with Fahrenheit.
            Mivatia.AnalyzIRFileSDK.TemperatureFormatInfo.CurrentInfo = new Mivatia.AnalyzIRFileSDK.TemperatureFormatInfo(Mivatia.AnalyzIRFileSDK.TemperatureUnit.Fahrenheit, 1);
            Bitmap iso;
            try
            {
                iso = file.GetThermalImage();
            }
            finally
            {
                Mivatia.AnalyzIRFileSDK.TemperatureFormatInfo.CurrentInfo = shown;
            }
            // (0, 0) at 290 K lies outside 292..295 K and shows the blue visual image. (3, 0) at
            // 293 K lies inside and keeps its palette colour.
            Assert.Equal(Color.Blue.ToArgb(), iso.GetPixel(0, 0).ToArgb());
            Assert.Equal(plain.ToArgb(), iso.GetPixel(3, 0).ToArgb());
            Assert.True(file.SetViewInfo(new ViewInfo { Type = ViewType.Fusion, Alpha = 50 }));
            Assert.Equal(ViewType.Fusion, file.GetViewInfo().Type);
            Color fused = file.GetThermalImage().GetPixel(3, 0);
            // With alpha 50 the fused pixel is a blend, so it equals neither the pure palette
            // colour nor the pure visual colour.
            Assert.NotEqual(plain.ToArgb(), fused.ToArgb());
            Assert.NotEqual(Color.Blue.ToArgb(), fused.ToArgb());
            file.SetViewInfo(new ViewInfo { Type = ViewType.VisualOnly });
            Assert.Equal(ViewType.VisualOnly, file.GetViewInfo().Type);

            RectangleF area = new RectangleF(0.25f, 0.25f, 0.5f, 0.5f);
            // The mapping area is given in fractions of the image, here the central half.
            // VisualSize stays the visual image's pixel size.
            Assert.True(file.SetMappingInfo(new MappingInfo { MappingArea = area }));
            Assert.Equal(area, file.GetMappingInfo().MappingArea);
            Assert.Equal(new Size(W, H), file.GetMappingInfo().VisualSize);
            Assert.True(mappingChanged > 0);

            Assert.True(file.SetVisualImage(new Bitmap(new MemoryStream(Png(Color.Red, 4, 2)))));
            Assert.Equal(new Size(4, 2), file.GetVisualImage().Size);
            Assert.True(file.SetCoverImage(new Bitmap(3, 3)));
            Assert.Equal(new Size(3, 3), file.GetCoverImage().Size);
        }

        [Fact]
        public void RotateAndMirrorMoveMarkersWithTheImage()
        {
            string path = MakeJpg();
            IThermalImageFile file = Open(path);
            IMarkerSpot spot = Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(7, 5)));
            IMarkerRectangle rect = Add(file, Factory(file).CreateMarkerRectangle("Ar1", FileParams, new Rectangle(1, 1, 3, 2)));
            IDelta delta = AddDelta(file, "De1", "Ar1", ValueType.MaxTemp, "TRef", ValueType.AvgTemp, 280f);
            int rotated = 0, mirrored = 0;
            file.RotationTypeChanged += (s, e) => rotated++;
            file.MirrorTypeChanged += (s, e) => mirrored++;

            file.Rotate(RotateType.Rotate90);
            Assert.Equal(new Size(H, W), file.GetThermalSize());
            // Rotate90 maps (x, y) to (H - 1 - y, x). So (7, 5) goes to (0, 7), and the value read
            // there is still the original pixel's.
            Assert.Equal(new Point(0, 7), spot.Point);
            Near(T(7, 5), spot.Value);
            Near(T(7, 5), file.GetValueAt(new Point(0, 7)));
            // The rectangle (1, 1, 3, 2) covers x 1..3 and y 1..2. These map to x 5 - y = 3..4 and
            // y = x = 1..3, so it becomes (3, 1, 2, 3).
            Assert.Equal(new Rectangle(3, 1, 2, 3), rect.Rectangle);
            Near(T(3, 2), rect.Max);
            IMarkerRectangle global = (IMarkerRectangle)file.Markers[0];
            Near(T(7, 5), global.Max);
            Near(T(0, 0), global.Min);
            Assert.Equal("TRef", delta.DeltaParams.DestName);
            Near(T(3, 2) - 280f, delta.Value);
            Assert.Equal(new Size(H, W), file.GetVisualImage().Size);
            Assert.Equal(1, rotated);

            file.Mirror(MirrorType.Vertical);
            // Here Vertical mirroring flips X, taking (0, 7) to (5, 7). Horizontal mirroring below
            // flips Y, taking it to (5, 0).
            Assert.Equal(new Point(H - 1, 7), spot.Point);
            Near(T(7, 5), spot.Value);
            Near(T(7, 5), file.GetValueAt(spot.Point));
            Assert.Equal(1, mirrored);
            file.Mirror(MirrorType.Horizontal);
            Assert.Equal(new Point(H - 1, 0), spot.Point);
            Near(T(7, 5), file.GetValueAt(spot.Point));

            Assert.True(file.Save());
            IThermalImageFile again = Open(path);
            // Rotation and mirroring are written by Save. The reloaded frame keeps the turned
            // size, marker position and delta value.
            Assert.Equal(new Size(H, W), again.GetThermalSize());
            Assert.Equal(new Point(H - 1, 0), ((IMarkerSpot)again.Markers["Sp1"]).Point);
            Near(T(3, 2) - 280f, again.Deltas["De1"].Value);
        }

        [Theory]
        [InlineData(RotateType.Rotate180, 0, 0)]
        [InlineData(RotateType.Rotate270, 5, 0)]
        public void EachRotationTurnsFrameAndMarkersAlike(RotateType rotation, int x, int y)
        {
            IThermalImageFile file = Open(MakeJpg());
            IMarkerSpot spot = Add(file, Factory(file).CreateMarkerSpot("Sp1", FileParams, new Point(7, 5)));

            file.Rotate(rotation);
            Assert.Equal(new Point(x, y), spot.Point);
            Near(T(7, 5), file.GetValueAt(spot.Point));
            Near(T(7, 5), spot.Value);
            Near(T(7, 5), ((IMarkerRectangle)file.Markers[0]).Max);
            Near(T(0, 0), ((IMarkerRectangle)file.Markers[0]).Min);
        }

        [Fact]
        public void MetadataIsKeptBySave()
        {
            string path = MakeJpg();
            IThermalImageFile file = Open(path);
            CameraInfo camera = file.GetCameraInfo();
            // These are the serial and model that the file written by IRFiles.Create carries.
            Assert.Equal("SN-42", camera.SerialNo);
            Assert.Equal("Cam-1", camera.Model);
            Assert.NotNull(camera.Logo);
            Assert.False(file.GetAudioAnnotation().Exist);
            Assert.False(file.GetGeoLocation().IsGPSValid);

            DateTime shot = new DateTime(2023, 1, 2, 3, 4, 5);
            byte[] wave = { 82, 73, 70, 70, 1, 2, 3 };
            Assert.True(file.SetGeoLocation(new GeoLocation { Longitude = 10.5, Latitude = 20.25 }));
            Assert.True(file.SetShotTime(shot));
            Assert.True(file.SetAudioAnnotation(new AudioAnnotation(true, AudioType.Wave, wave)));
            Assert.True(file.SetNoteAnnotation("a note"));
            Assert.True(file.SetTagAnnotation(new[] { "roof", "leak" }));
            Assert.True(file.SetFavorite(true));
            // SetFavorite(true) runs before this call. Yet after the reload, FAVORITE reads "Y",
            // so the favourite flag, not the later user-data value, is what Save keeps under that
            // key.
            Assert.True(file.SetUserData("FAVORITE", "maybe"));
            Assert.True(file.Save());

            IThermalImageFile again = Open(path);
            GeoLocation geo = again.GetGeoLocation();
            Assert.True(geo.IsGPSValid);
            Assert.Equal(10.5, geo.Longitude);
            Assert.Equal(20.25, geo.Latitude);
            Assert.Equal(shot.Ticks, again.GetShotTime().Ticks);
            AudioAnnotation audio = again.GetAudioAnnotation();
            Assert.True(audio.Exist);
            Assert.Equal(AudioType.Wave, audio.Type);
            Assert.Equal(wave, audio.Data);
            Assert.Equal("a note", again.GetNoteAnnotation());
            Assert.Equal(new[] { "roof", "leak" }, again.GetTagAnnotation());
            // Tags are also exposed as the TAG user-data entry, joined with a newline.
            Assert.Equal("roof\nleak", again.GetUserData("TAG"));
            Assert.True(again.GetFavorite());
            Assert.Equal("Y", again.GetUserData("FAVORITE"));
        }

        [Fact]
        public void ALocationWestAndSouthIsValidGps()
        {
            IThermalImageFile file = Open(MakeJpg());
            // Negative longitude and latitude, west and south, must still count as a valid GPS
            // fix.
            Assert.True(file.SetGeoLocation(new GeoLocation { Longitude = -43.25, Latitude = -22.5 }));
            Assert.True(file.GetGeoLocation().IsGPSValid);
        }
    }
}
