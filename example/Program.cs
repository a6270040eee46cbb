// Does the host program's part: creates the converter through IConvert, calls it only on a
// route that one of its install attributes registers, and writes what it returns.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NoahDataInterfaces;
using Privevex.Noah.ActionConverters;

/// <summary>
/// Runs one conversion from the command line and returns 0 when the converter was called or 1 when
/// the arguments or the route are refused.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // Exactly five arguments are needed. Any other count prints the usage line and returns 1
        // before anything is parsed.
        if (args.Length != 5)
        {
            Console.Error.WriteLine("usage: example <dataType> <fromFormat> <toFormat> <input file> <output file>");
            return 1;
        }
        // The three codes must parse as 16-bit integers. short.Parse throws on text that is not a
        // number or is out of range, so no exit code is returned in that case.
        var dataType = short.Parse(args[0]);
        var fromFormat = short.Parse(args[1]);
        var toFormat = short.Parse(args[2]);

        // A route counts only when one single install attribute lists the data type and also has
        // both formats. An attribute for the data type and another for the formats do not add up
        // to a match.
        var registered = typeof(ConvertAction).GetCustomAttributes<NoahActionConverterInstallAttribute>()
            .Any(a => a.DataTypes.Contains(dataType) && a.FromFormat == fromFormat && a.ToFormat == toFormat);
        if (!registered)
        {
            Console.Error.WriteLine($"No converter is registered for data type {dataType} from {fromFormat} to {toFormat}.");
            return 1;
        }

        // The instance is used only through IConvert, the way a host calls it.
        var converter = (IConvert)Activator.CreateInstance(typeof(ConvertAction));
        var result = converter.ConvertData(dataType, fromFormat, toFormat, File.ReadAllBytes(args[3]));
        // A null result still counts as a completed call: exit code 0, and no output file is
        // created.
        if (result == null)
        {
            Console.WriteLine("The converter gave no result.");
            return 0;
        }
        File.WriteAllBytes(args[4], result);
        Console.WriteLine($"Wrote {result.Length} bytes to {args[4]}.");
        return 0;
    }
}
