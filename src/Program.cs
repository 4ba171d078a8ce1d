/*
 * Creates one RemotingProxy from the Database and UserID app settings and runs the main window
 * with it; STAThread is needed for the window's file dialogs.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using ApServerProvider;

namespace Garravik.MES.Forms
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            //登录用户取自配置文件(UserID)
            RemotingProxy remotingProxy = new RemotingProxy(ConfigurationManager.AppSettings["Database"], ConfigurationManager.AppSettings["UserID"]);
            Application.Run(new MainForm(remotingProxy));
        }
    }
}
