/*
 * Defines the entry point, which returns at once and ignores its arguments.
 */
namespace ValberioEngineTestProject
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
