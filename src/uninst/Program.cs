using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace uninst
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int uninstall = 0;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Sprawdzanie, czy podane są niezbędne argumenty
            if (args.Length < 2)
            {
                return;
            }

            if (!int.TryParse(args[0], out uninstall))
                return;

            if (uninstall == 2)
            {
                // Rejoins an unquoted path split on spaces. "C:\Program" and "Files\X" become
                // "C:\Program Files\X".
                string dir = string.Join(" ", args, 1, args.Length - 1);
                Application.Run(new Form1(uninstall, null, dir));
            }
            else
            {
                var list = new List<string>();

                // Pobieranie nazw plików do wykluczenia z argumentów
                for (int i = 1; i < args.Length; i++)
                {
                    list.Add( args[i]);
                }
                var files = list.ToArray();

                // Otwarcie formularza z odpowiednimi argumentami
                Application.Run(new Form1(uninstall, files, null));
            }

        }
    }
}
