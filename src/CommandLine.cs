/*
 * Declares a class whose only constructor does nothing but return.
 */
namespace Mercury
{
    class CommandLine
    {
        public CommandLine()
        {
            return;
        }
    }
}
