namespace InstrumentHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
        }
    }
}
