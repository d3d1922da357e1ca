using System;
using System.Windows.Forms;
using NotifyForUplader;

namespace NotifyExample
{
    // Does the host product's part: NotifyExample <identifier> <version> <title> <text> <icon> <time in ms>
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new Notify(args[0], args[1], args[2], args[3], args[4], Convert.ToInt32(args[5])).Show();
            Application.Run();
        }
    }
}
