using System;
using Teltario.Common;

namespace Example
{
    /// <summary>
    /// Does what a host does with the parts: parses temperatures and distances, opens thermal
    /// files through the validators, detects and reads cameras, and plays a file back as a camera.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "temperature":
                    return args.Length == 2 ? PrintTemperature(args[1]) : Usage();
                case "distance":
                    return args.Length == 2 ? PrintDistance(args[1]) : Usage();
                default:
                    return Usage();
            }
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: Example.exe temperature <text> | distance <text> | open <file> [x y] [png] | camera | playback <file>");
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
                Console.WriteLine(distance);
            }
            return 0;
        }
    }
}
