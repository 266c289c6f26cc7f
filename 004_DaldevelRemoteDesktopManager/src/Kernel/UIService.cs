using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public interface IMainForm
    {
        Forms.ITreeConnectionSource CurrentAllConnectionTree { get; }

        Forms.ITreeConnectionSource GlobalConnectionSource { get; }

        Forms.ITreeConnectionSource PersonalConnectionSource { get; }

        void RefreshDataSources();

        void RefreshSelectedDataSource();
    }

    public class SystemMessageResult
    {
        public bool DontShowMessageAgain { get; set; }
    }

    /// <summary>
    /// The program's dialogs. No window is drawn here: each message goes to the log and the console, and each question
    /// is answered with its first button (Yes, OK, the first choice).
    /// </summary>
    public static class UIService
    {
        public static IMainForm FrmMain { get; set; }

        private static void Show(string kind, string message)
        {
            LogManager.LogInfo($"[{kind}] {message}");
            Console.WriteLine(message);
        }

        public static void ShowMessage(string message) => Show("Message", message);

        public static DialogResult ShowYesNoWarningMessage(string message)
        {
            Show("Warning", message);
            return DialogResult.Yes;
        }

        public static DialogResult ShowOKCancelWarningMessage(string message)
        {
            Show("Warning", message);
            return DialogResult.OK;
        }

        public static DialogResult ShowQuestionMessage(string message, string firstButton, string secondButton)
        {
            Show("Question", $"{message} [{firstButton}] [{secondButton}]");
            return DialogResult.Yes;
        }

        public static SystemMessageResult ShowSystemMessage(string message)
        {
            Show("System message", message);
            return new SystemMessageResult();
        }

        public static void PromptVersionMismatchMessage()
        {
            Show("Warning", "The data source was made by another version of the program.");
        }

        /// <summary>
        /// The data source picker: with no window to pick in, the default one.
        /// </summary>
        public static BaseConnectionDataSource SelectDataSource() => DataSourceManager.GetDefaultDataSource();

        /// <summary>
        /// Setting up an authenticator needs a QR code shown to the user: not possible without a window.
        /// </summary>
        public static bool ConfigureGoogleAuthenticator(ConnectionEngine engine, TwoFactorInfo twoFactorInfo, bool isOptional)
        {
            Show("Question", "An authenticator application must be configured, which needs a window.");
            return false;
        }
    }
}
