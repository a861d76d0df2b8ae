/*
 * Program entry: runs Command with the arguments, returning its exit code.
 */

namespace GTX6CMD
{
    class Program
    {
        static int Main(string[] args)
        {
            return new Command().Run(args);
        }
    }
}
