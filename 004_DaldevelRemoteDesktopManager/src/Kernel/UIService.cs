using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using WebKit;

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

    public class PromptVariableResult
    {
        public bool Canceled { get; set; }

        public string Variable { get; set; }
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

        /// <summary>
        /// Whether the main window is there (its entry trees need the images of the entries).
        /// </summary>
        public static bool Initialized => FrmMain != null;

        private static void Show(string kind, string message)
        {
            LogManager.LogInfo($"[{kind}] {message}");
            Console.WriteLine(message);
        }

        public static void ShowMessage(string message) => Show("Message", message);

        public static void ShowErrorMessage(string message) => Show("Error", message);

        public static void ShowErrorMessage(string message, bool showDetails) => Show("Error", message);

        public static bool ShowConfirmationMessage(string message)
        {
            Show("Question", message);
            return true;
        }

        /// <summary>
        /// Answers Retry.
        /// </summary>
        public static bool ShowRetryMessage(string message)
        {
            Show("Question", message + " [Retry] [Cancel]");
            return true;
        }

        public static DialogResult ShowYesNoCancelMessage(Drawing.Image image, string message, string yesButton, string noButton, string cancelButton, object valideWindow = null)
        {
            Show("Question", $"{message} [{yesButton}] [{noButton}] [{cancelButton}]");
            return DialogResult.Yes;
        }

        /// <summary>
        /// Runs the work while a progress message would be shown.
        /// </summary>
        public static void ShowWaitProgress(string message, Action action)
        {
            Show("Progress", message);
            action();
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public static void Invoke(Action action) => ThreadManager.Invoke(action);

        /// <summary>
        /// The message of an entry before it opens; a pass code asked with it must be typed, which needs a window.
        /// </summary>
        public static bool PromptBeforeConnectionMessage(ConnectionEngine engine, ConnectionEvents connectionEvents)
        {
            Show("Message", connectionEvents.BeforeConnectionPromptMessage);
            if (!string.IsNullOrEmpty(connectionEvents.BeforeConnectionPassCode))
            {
                Show("Question", "A pass code must be typed, which needs a window.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The message of an entry before it opens, with a comment for the session's tab: OK, with no comment.
        /// </summary>
        public static PromptVariableResult PromptBeforeConnectionMessageWithVariable(ConnectionEngine engine, ConnectionEvents connectionEvents, EventMessagePromptMode promptMode)
        {
            Show("Message", connectionEvents.BeforeConnectionPromptMessage + " [OK] [Cancel]");
            return new PromptVariableResult { Variable = string.Empty };
        }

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
        /// <summary>
        /// The GoToAssist sign-in, in a web view with no window: the sign-in page is loaded and, with autoLogin, its
        /// login form is found, filled with the user name and password and submitted. A sign-in that ends on the
        /// application's address gives the authorization code of that address's query; otherwise the code is empty.
        /// </summary>
        public static string ShowGoToAssistLogin(ConnectionEngine engine, string userName, string password, bool autoLogin, string applicationUrl, string authorizationUrl)
        {
            Show("GoToAssist", "Sign-in at " + authorizationUrl);
            var webView = new WebView();
            webView.Navigate(authorizationUrl);
            if (autoLogin)
            {
                HtmlDiscoverResult form = HtmlDiscoverHelper.Discover(webView.MainFrame, new Connection { WebBrowserUrl = authorizationUrl });
                if (form.Discovered)
                {
                    DomHtmlElement[] controls = webView.MainFrame.GetAllElements<DomHtmlElement>().ToArray();
                    if (FindControl(controls, form.UserNameControlId) is DomHtmlInputElement user)
                        user.Value = userName;
                    if (FindControl(controls, form.PasswordControlId) is DomHtmlInputElement pwd)
                        pwd.Value = password;
                    FindControl(controls, form.SubmitControlId)?.Click(webView);
                }
            }

            string url = webView.MainFrameUrl ?? string.Empty;
            string code = url.StartsWith(applicationUrl, StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                ? HttpUtility.ParseQueryString(uri.Query)["code"]
                : null;
            if (string.IsNullOrEmpty(code))
            {
                Show("Error", "The GoToAssist sign-in did not end: " + url);
                return string.Empty;
            }
            return code;
        }

        private static DomHtmlElement FindControl(DomHtmlElement[] controls, string id)
        {
            return string.IsNullOrEmpty(id) ? null : controls.FirstOrDefault(control => control.GetAttribute("id") == id)
                ?? controls.FirstOrDefault(control => control.GetAttribute("name") == id);
        }

        /// <summary>
        /// The computer picker: with no window to pick in, the first unattended machine of the company.
        /// </summary>
        public static string SelectGoToAssistComputer(ConnectionEngine engine, string companyId, string accessToken)
        {
            GoToAssistMachine machine = GoToAssistHelper.GetUnnatendedMachines(companyId, accessToken).FirstOrDefault();
            Show("Question", machine == null ? "No GoToAssist computer to pick." : $"GoToAssist computer: {machine.MachineName} ({machine.MachineStatus})");
            return machine?.MachineUuid;
        }

        public static bool ConfigureGoogleAuthenticator(ConnectionEngine engine, TwoFactorInfo twoFactorInfo, bool isOptional)
        {
            Show("Question", "An authenticator application must be configured, which needs a window.");
            return false;
        }
    }
}
