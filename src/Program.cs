using System;

namespace PhysicsDemolition
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            string traceListenerFilename = "";
            if (args.Length > 0)
                traceListenerFilename = args[0];

            if (System.Diagnostics.Debugger.IsAttached == true)
            {
                using (Game1 game = new Game1(traceListenerFilename, args.Length))
                    game.Run();
            }
            else
            {
                try
                {
                    using (Game1 game = new Game1(traceListenerFilename, args.Length))
                        game.Run();
                }
                catch (Exception e)
                {
                    using (ExceptionGameXbox game = new ExceptionGameXbox(e))
                        game.Run();
                }
            }
        }
    }
#endif
}
