/*
 * Runs one of five command-line tasks chosen by the first argument and returns the process exit
 * code: 0 on success, 1 when the input is rejected or a login fails, 2 for a wrong command or
 * argument count. Opening a file asks each validator in turn and lets the first that recognises it
 * create the reader. Camera detection shows a host form and hands its handle to the static camera
 * class before detecting and clears it afterwards. Detected cameras and file playback both go
 * through ReadFrames, which logs in, reads a few frames and logs out.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using NORVAVAN.IRCamera;
using Teltario.Common;
using Teltario.ObreVio;
using Teltario.ThermalImageFile;

namespace Example
{
    /// <summary>
    /// Does what a host does with the parts: parses temperatures and distances, opens thermal
    /// files through the validators, detects and reads cameras, and plays a file back as a camera.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WndProc prints only messages with this number; every other message passes to the base
        /// class without being printed.
        /// </summary>
        const int WM_CAMERA = 1124;

        /// <summary>
        /// The host window: its handle is where the drivers post their connect (1) and disconnect
        /// (2) messages.
        /// </summary>
        class HostForm : Form
        {
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_CAMERA)
                    Console.WriteLine(string.Format("message {0}: camera {1}, {2}", m.Msg, m.WParam, m.LParam));
                // Called for every message, printed or not, so the form's own handling still runs.
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Windows Forms controls and their message handling need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments the empty command falls to the default case and prints the usage.
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "temperature":
                    return args.Length == 2 ? PrintTemperature(args[1]) : Usage();
                case "distance":
                    return args.Length == 2 ? PrintDistance(args[1]) : Usage();
                case "open":
                    // Accepts the file alone (2), file and png (3), file and point (4), or file,
                    // point and png (5).
                    return args.Length >= 2 && args.Length <= 5 ? OpenFile(args) : Usage();
                case "camera":
                    return args.Length == 1 ? DetectCameras() : Usage();
                case "playback":
                    return args.Length == 2 ? PlayBack(args[1]) : Usage();
                default:
                    return Usage();
            }
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: Example.exe temperature <text> | distance <text> | open <file> [x y] [png] | camera | playback <file>");
            // Usage errors return 2, so they can be told apart from a rejected input (1).
            return 2;
        }

        static int PrintTemperature(string text)
        {
            Temperature temperature;
            if (!Temperature.TryParse(text, out temperature))
            {
                Console.Error.WriteLine("not a temperature: " + text);
                return 1;
            }
            // CurrentInfo is global, so it is set again before each ToString; afterwards the last
            // unit in this list stays current.
            foreach (TemperatureUnit unit in new[] { TemperatureUnit.Celsiur, TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit })
            {
                TemperatureFormatInfo.CurrentInfo = new TemperatureFormatInfo(unit, 2);
                Console.WriteLine(temperature.ToString(true));
            }
            return 0;
        }

        static int PrintDistance(string text)
        {
            Distance distance;
            if (!Distance.TryParse(text, out distance))
            {
                Console.Error.WriteLine("not a distance: " + text);
                return 1;
            }
            foreach (DistanceUnit unit in new[] { DistanceUnit.Meters, DistanceUnit.Feet })
            {
                DistanceFormatInfo.CurrentInfo = new DistanceFormatInfo(unit, 2);
                // Printed once per unit, each time after CurrentInfo has been switched.
                Console.WriteLine(distance);
            }
            return 0;
        }
    
        static int OpenFile(string[] args)
        {
            string fileName = args[1];
            IThermalImageFile file = null;
            // Order matters: the first validator whose check returns anything but None creates the
            // file, and later ones are not asked.
            foreach (IThermalImageFileValidator validator in new IThermalImageFileValidator[] { Mivatia.AnalyzIRFileSDK.AnalyzIRFileSDKValidator.Instance, ObreVioValidator.Instance })
            {
                if (validator.IsValidFile(fileName) != Teltario.ThermalImageFile.FileType.None)
                {
                    Console.WriteLine("validator: " + validator.Name);
                    file = validator.Create();
                    break;
                }
            }
            // Both an unrecognised file and a failed Open end here with the same message.
            if (file == null || !file.Open(fileName))
            {
                Console.Error.WriteLine("no validator takes " + fileName);
                return 1;
            }
            // The finally closes the file on every path once it has opened, including the early
            // return below and a parse exception from the point arguments.
            try
            {
                Size size = file.GetThermalSize();
                ThermalParams thermalParams = file.GetThermalParams();
                Console.WriteLine("file type: " + file.FileType);
                Console.WriteLine("thermal size: " + size.Width + " x " + size.Height);
                Console.WriteLine(string.Format("thermal params: emissivity {0}, distance {1} m, reflected {2} K, atmosphere {3} K, humidity {4}, optics {5} K / {6}",
                    thermalParams.Emissivity, thermalParams.Distance, thermalParams.ReflTemp, thermalParams.AtmTemp,
                    thermalParams.RelHumidity, thermalParams.ExtOptTemp, thermalParams.ExtOptTrans));
                // Without x and y the centre is used: a 640 x 480 image gives 320,240.
                Point point = args.Length >= 4 ? new Point(int.Parse(args[2]), int.Parse(args[3])) : new Point(size.Width / 2, size.Height / 2);
                Console.WriteLine("value at " + point.X + "," + point.Y + ": " + file.GetValueAt(point));
                foreach (IMarker marker in file.Markers)
                {
                    IMeasurable measurable = marker as IMeasurable;
                    IMarkerSpot spot = marker as IMarkerSpot;
                    if (measurable != null)
                        Console.WriteLine(string.Format("marker {0} ({1}): max {2}, min {3}, avg {4}", marker.Name, marker.Type, measurable.Max, measurable.Min, measurable.Avg));
                    else if (spot != null)
                        Console.WriteLine(string.Format("marker {0} ({1}): {2}", marker.Name, marker.Type, spot.Value));
                }
                foreach (IDelta delta in file.Deltas)
                    Console.WriteLine(string.Format("delta {0}: {1}", delta.Name, delta.Value));
                // Lengths 3 and 5 are the ones that end with a png path, so it is always the last
                // argument (args[2] or args[4]).
                if (args.Length == 3 || args.Length == 5)
                {
                    // A null bitmap is allowed here; using skips disposing it, and the check below
                    // reports it.
                    using (Bitmap image = file.GetThermalImage())
                    {
                        if (image == null)
                        {
                            Console.Error.WriteLine(fileName + " has no thermal image to save");
                            return 1;
                        }
                        image.Save(args[args.Length - 1], ImageFormat.Png);
                    }
                    Console.WriteLine("thermal image saved to " + args[args.Length - 1]);
                }
            }
            finally
            {
                file.Close();
            }
            return 0;
        }
    
        static int DetectCameras()
        {
            using (HostForm form = new HostForm())
            using (OWBIRCameraDetectControl control = new OWBIRCameraDetectControl())
            {
                form.Controls.Add(control);
                form.Show();
                // Set before detection starts, so messages posted while cameras are found and read
                // reach the form.
                OWBRIRCamera.HMessage = form.Handle;
                control.StartDetector(DetectType.IR_Ethernet2 | DetectType.IR_USB2 | DetectType.IR_Z_USB);
                // Handles the messages pending at this moment only; Items is counted right after,
                // so it holds whatever was found by then.
                Application.DoEvents();
                Console.WriteLine(control.Items.Count + " camera(s) found");
                for (int i = 0; i < control.Items.Count; i++)
                {
                    OWBIRCameraInfo info = control.GetIRCameraInfo(i);
                    OWBRIRCamera camera;
                    switch (info.CameraType)
                    {
                        case IRCameraType.OWBNET2: camera = new NORVAVANNet2RIRCamera(i); break;
                        case IRCameraType.OWBUSB2: camera = new NORVAVANUsbRIRCamera(i); break;
                        case IRCameraType.OWBZUSB: camera = new OWBZUsbRIRCamera(i); break;
                        // Cameras of any other type are skipped without a line of output.
                        default: continue;
                    }
                    Console.WriteLine(string.Format("camera {0}: {1} at {2}", i, info.CameraType, info.Address));
                    ReadFrames(camera, info.Address, 80, "admin", "admin");
                }
                control.StopDetector();
                Application.DoEvents();
                // Cleared before the form is disposed at the end of the using block, after a last
                // DoEvents has let it print the pending messages.
                OWBRIRCamera.HMessage = IntPtr.Zero;
            }
            return 0;
        }

        static int PlayBack(string fileName)
        {
            // A file is opened through the same login call with port 0 and empty credentials; exit
            // code 1 means the login failed.
            return ReadFrames(new NORVAVANFileRIRCamera(0), fileName, 0, "", "") ? 0 : 1;
        }

        /// <summary>
        /// Lets the host window print the camera messages; playback shows no window.
        /// </summary>
        static void PumpMessages()
        {
            // Playback opens no form, so there is no message handling to run.
            if (Application.OpenForms.Count > 0)
                Application.DoEvents();
        }

        /// <summary>
        /// Logs in, prints the temperature at the centre (through the camera's LUT) of a few frames,
        /// and logs out.
        /// </summary>
        static bool ReadFrames(OWBRIRCamera camera, string connectString, int port, string userName, string password)
        {
            // The camera is disposed on every path, including a failed login.
            using (camera)
            {
                if (!camera.LoginCamera(connectString, port, userName, password))
                {
                    Console.Error.WriteLine("login failed: " + connectString);
                    return false;
                }
                Console.WriteLine(string.Format("logged in: {0} {1}, {2} x {3}", camera.CameraModel, camera.CameraSeriesNo, camera.Width, camera.Height));
                // tries counts every attempt, successful or not, so at most 100 GetFrame calls are
                // made and at most 3 frames are printed; a failed call waits 50 ms before the
                // next.
                for (int frame = 0, tries = 0; frame < 3 && tries < 100; tries++)
                {
                    ushort[,] values;
                    DateTime time;
                    PumpMessages();
                    if (!camera.GetFrame(out values, out time))
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    // The middle element of each dimension: a 480 x 640 array gives [240, 320].
                    ushort count = values[values.GetLength(0) / 2, values.GetLength(1) / 2];
                    // The raw count indexes the camera's LUT to give kelvin; frame is incremented
                    // only here, so numbering starts at 1 and counts only frames that were read.
                    Console.WriteLine(string.Format("frame {0}: centre {1} = {2:F2} K", ++frame, count, camera.LUT[count]));
                }
                camera.LogoutCamera();
                // Gives the host form a chance to print the message that follows the logout.
                PumpMessages();
            }
            // True means the login succeeded, even if fewer than three frames were read.
            return true;
        }
    }
}
