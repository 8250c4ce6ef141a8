/*
 * Registers or unregisters an application's browser-emulation setting, taking its input from the
 * command line or from app settings and passing it to WebBrowserHelper. Main checks the input and
 * fills slot 0 with the app name and slots 1 and 2 with letters from r, u, x and X, supplying
 * defaults for any that are missing. process then finds the bitness letter in either slot and
 * reads the action from the other. Every validation failure prints a message and returns before
 * the registry is touched.
 */
namespace googlemapfixer
{
    using System;

    internal class Program
    {
        /// <summary>
        /// Only lowercase r or u count, so "R" is not an action.
        /// </summary>
        private static bool checkaction(string s)
        {
            if (s == "r" || s == "u")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both cases count as bitness, and the case picks the registry view later in process.
        /// </summary>
        private static bool checkbitness(string s)
        {
            if (s == "x" || s == "X")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for any of the four letters. Main uses it both to refuse an option letter in the
        /// app-name position and to refuse unknown options.
        /// </summary>
        private static bool checkparameter(string s)
        {
            if (checkaction(s))
            {
                return true;
            }
            return checkbitness(s);
        }

        private static void PrintUsage()
        {
            Console.WriteLine("Usage syntax googlemapfixer.exe <Appname> [r]/[u].");
            Console.WriteLine("r: Register");
            Console.WriteLine("u: Unregister");
        }

        private static void Main(string[] args)
        {
            string[] paras;
            // With no arguments the app name and action come from app settings. A failure to read
            // them is swallowed, leaving empty strings that lead to the usage text.
            if (args == null || args.Length == 0)
            {
                var AppName = "";
                var Register = "";
                try
                {
                    AppName = System.Configuration.ConfigurationManager.AppSettings["AppNameReg"];
                    Register = System.Configuration.ConfigurationManager.AppSettings["Register"];
                }
                catch (Exception)
                {

                }
                if(string.IsNullOrWhiteSpace(AppName))
                {
                    PrintUsage();
                    return;
                }
                // Defaulting to "r" gives args two entries, so the two-argument branch below
                // handles it. A setting other than the four letters is reported as unknown.
                if (string.IsNullOrWhiteSpace(Register))
                {
                    Register = "r";
                }
                args = new string[2];
                args[0] = AppName;
                args[1]= Register;

            }
            // Refuses a first argument that is itself an option letter, for example
            // "googlemapfixer.exe r".
            if (checkparameter(args[0]))
            {
                Console.WriteLine("Appname must be specified");
                return;
            }
            // Only slots 0 to 2 are used; the rest stay null.
            paras = new string[10];
            paras[0] = args[0];
            if (args.Length > 2)
            {
                if (!checkparameter(args[1]))
                {
                    Console.WriteLine($"Unknown parameter: {args[1]}");
                    return;
                }
                if (!checkparameter(args[2]))
                {
                    Console.WriteLine($"Unknown parameter: {args[2]}");
                    return;
                }
                paras[1] = args[1];
                paras[2] = args[2];
            }
            else if (args.Length > 1)
            {
                // The missing letter comes from the other kind. A bitness letter gets action "r"
                // and an action letter gets bitness "x", so "App u" becomes App, u, x.
                if (checkparameter(args[1]))
                {
                    paras[1] = args[1];
                    if (!checkaction(args[1]))
                    {
                        paras[2] = "r";
                    }
                    else
                    {
                        paras[2] = "x";
                    }
                }
                else
                {
                    Console.WriteLine($"Unknown parameter: {args[1]}");
                    return;
                }
            }
            // With only the app name given, the defaults are register and lowercase x.
            if (args.Length < 2)
            {
                paras[1] = "r";
                paras[2] = "x";
            }
            // The comparison ignores case, so "x" with "X" is refused, as is "r" with "r"; "r"
            // with "u" differ and pass.
            if (paras[1].ToLower() == paras[2].ToLower())
            {
                Console.WriteLine($"parameter: {paras[1]} is duplicated");
                return;

            }

            process(paras);
        }

        /// <summary>
        /// Uppercase X selects the 64-bit registry view and lowercase x the default one. The action
        /// is unregister only on an exact "u", and anything else registers.
        /// </summary>
        private static void process(string[] param)
        {
            var AppName = param[0];
            var x64 = false;
            //check parameter 1 is x or X
            var Register = true;
            if (checkbitness(param[1]))
            {
                if (param[1] == "X")
                {
                    x64 = true;
                }
                if (param[2] == "u")
                {   //Register = false means unregister;
                    Register = false;
                }
            }
            else
            {
                if (checkbitness(param[2]))
                {
                    if (param[2] == "X")
                    {
                        x64 = true;
                    }

                    if (param[1] == "u")
                    {
                        Register = false;
                    }
                }
            }
            // Any exception from the registry work is reported by its message only, so the process
            // still ends normally.
            try
            {
                if (Register)
                {
                    var version = WebBrowserHelper.GetBrowserVersion();
                    Console.WriteLine($"IE max version: {version}");
                    WebBrowserHelper.FixBrowserVersion(AppName, x64);
                }
                else
                {
                    WebBrowserHelper.UnFixBrowserVersion(AppName, x64);
                }
                Console.WriteLine("Process successful");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Process failed with exception: {ex.Message}");
            }
            // Keeps the console output on screen for a second before the process ends.
            System.Threading.Thread.Sleep(1000);
        }
    }
}
