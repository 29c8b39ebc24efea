/*
 * Takes one CAEX file path from the command line and loads it. It prints each instance hierarchy
 * as an indented tree of internal elements with their attributes, then prints every validation
 * finding, then writes a copy with a "_saved" suffix next to the input. The exit code is 2 for a
 * wrong argument count, 1 when the file cannot be read and 0 otherwise.
 */
using Valberio.Engine.CAEX;
using Valberio.Engine.Services;

namespace ValberioExample
{
    /// <summary>
    /// Loads a CAEX file, prints its instance hierarchies, validates it and saves a copy beside it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: example <file>");
                return 2;
            }

            CAEXDocument document;
            // Only I/O, access and XML parse errors become exit code 1; any other exception from
            // loading propagates out of Main.
            try
            {
                document = CAEXDocument.LoadFromFile(args[0]);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Xml.XmlException)
            {
                Console.Error.WriteLine($"Cannot read '{args[0]}': {e.Message}");
                return 1;
            }

            foreach (var hierarchy in document.CAEXFile.InstanceHierarchy)
            {
                Console.WriteLine(hierarchy.Name);
                foreach (var element in hierarchy.InternalElement)
                    Print(element, 1);
            }

            // The validator service exists only while validating; the finally block unregisters it
            // even when ValidateAll throws.
            var validator = ValidatorService.Register();
            try
            {
                foreach (var finding in validator.ValidateAll(document))
                    Console.WriteLine($"{finding.ValidationType}: {finding.ValidationInformation}");
            }
            finally
            {
                ValidatorService.UnRegister();
            }

            // For an input "data/a.aml" this gives the absolute folder of data joined with
            // "a_saved.aml".
            var copy = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])),
                Path.GetFileNameWithoutExtension(args[0]) + "_saved" + Path.GetExtension(args[0]));
            document.SaveToFile(copy, true);
            Console.WriteLine($"Saved {copy}");
            return 0;
        }

        /// <summary>
        /// Each depth level adds two spaces, and attributes are indented two more than their
        /// element; at depth 1 an element gets two spaces and its attributes four.
        /// </summary>
        private static void Print(InternalElementType element, int depth)
        {
            var indent = new string(' ', depth * 2);
            Console.WriteLine($"{indent}{element.Name} : {element.RefBaseSystemUnitPath}");
            foreach (var attribute in element.Attribute)
                Console.WriteLine($"{indent}  {attribute.Name} = {attribute.Value}");
            foreach (var child in element.InternalElement)
                Print(child, depth + 1);
        }
    }
}
