/*
 * Runs the hidden FlipController form on the main thread unless the named mutex shows that another
 * instance already holds it.
 */
using System;
using System.Threading;
using StaticTools;
using System.Windows.Forms;


namespace FlipControllerWinForm
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>

        [STAThread]
        static void Main()
        {
            bool createNew;

            // A mutex name without a prefix is scoped to the session, so each session can run one
            // instance.
            using (Mutex Mychecker = new Mutex(true, "FlipController", out createNew))
            {
                if (createNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new FlipController());
                }
            }
        }
    }
}
