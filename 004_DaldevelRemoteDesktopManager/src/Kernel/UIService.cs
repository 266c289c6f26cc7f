using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using WebKit;
using PasswordManagerAccess.Duo;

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

        /// <summary>
        /// Setting up an authenticator needs a QR code shown to the user: not possible without a window.
        /// </summary>
        public static bool ConfigureGoogleAuthenticator(ConnectionEngine engine, TwoFactorInfo twoFactorInfo, bool isOptional)
        {
            Show("Question", "An authenticator application must be configured, which needs a window.");
            return false;
        }

        public static void ShowErrorMessage(string caption, string message) => Show("Error", $"{caption}: {message}");

        public static DialogResult ShowYesNoCancelMessage(Drawing.Image image, string message, string yesButton, string noButton)
        {
            Show("Question", $"{message} [{yesButton}] [{noButton}]");
            return DialogResult.Yes;
        }

        /// <summary>
        /// A text that the user types: with no window, a line read from the console (none at its end: canceled).
        /// </summary>
        private static string Ask(string question)
        {
            Show("Prompt", question);
            return Console.In.ReadLine();
        }

        /// <summary>
        /// A code with the choice to remember this device: the line "CODE" or "CODE remember".
        /// </summary>
        private static PromptResult AskCode(string question)
        {
            string line = Ask(question);
            if (line == null)
            {
                return new PromptResult { Canceled = true };
            }
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return new PromptResult { Result = words.FirstOrDefault() ?? string.Empty, Remember = words.Skip(1).Contains("remember") };
        }

        public static string ShowKeyAgentKeyPassword(string keyName) => Ask($"Password of the private key {keyName}");

        public static string ShowTwoFactorCode(string name) => Ask($"{name} code");

        public static string ShowApplicationPassword() => Ask("Application password");

        public static ISharePasswordResult ShowOnePasswordLogin(ConnectionEngine engine, string databaseName)
        {
            string password = Ask($"Master password of the 1Password data {databaseName}");
            return new PromptResult { Canceled = password == null, Passphrase = password };
        }

        public static IPasscodeResult ShowPasswordManagementTwoFactorLogin(ConnectionEngine engine, PasswordManagerAccessTwoFactorMode mode, bool rememberMeVisible)
        {
            PromptResult result = AskCode($"{mode} code");
            result.Remember &= rememberMeVisible;
            return result;
        }

        public static IDuo2FAResult ShowPasswordManagerAccessDuo2FA(DuoDevice[] devices, bool showRemember, bool showPasscode, bool isLastPass)
        {
            DuoDevice device = devices?.FirstOrDefault(d => d.Factors.Length > 0);
            Show("Question", device == null ? "No Duo device to choose" : $"Duo: {device.Name}, {device.Factors[0]}");
            return new PromptResult { Canceled = device == null, DuoDevice = device, DuoFactor = device?.Factors[0] ?? default };
        }

        public static ISelectOnePasswordEntryResult ShowSelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialsConnection)
        {
            string uuid = Ask($"1Password entry of {credentialsConnection.OnePasswordName} (its id)");
            return new PromptResult { Canceled = uuid == null, UuId = uuid };
        }

        public static IZohoTwoFactorResult ShowZohoVaultTwoFactorAuthentification(ConnectionEngine engine)
        {
            PromptResult result = AskCode("Zoho Vault code");
            return new ZohoTwoFactorResult { Cancel = result.Canceled, Code = result.Result, RememberMe = result.Remember };
        }

        /// <summary>
        /// Setting up a second factor needs a window: canceled.
        /// </summary>
        public static ITwoFactorConfigurationResult ShowTwoFactorConfiguration(TwoFactorAuthenticationType type, TwoFactorInfo info)
        {
            Show("Question", "A second factor must be configured, which needs a window.");
            return new PromptResult { Canceled = true, Info = info };
        }

        private class PromptResult : ISharePasswordResult, IPasscodeResult, IDuo2FAResult, ISelectOnePasswordEntryResult, ITwoFactorConfigurationResult
        {
            public bool Canceled { get; set; }

            public string Passphrase { get; set; }

            public string Result { get; set; }

            public bool Remember { get; set; }

            public DuoDevice DuoDevice { get; set; }

            public DuoFactor DuoFactor { get; set; }

            public string UuId { get; set; }

            public TwoFactorInfo Info { get; set; }
        }

        private class ZohoTwoFactorResult : IZohoTwoFactorResult
        {
            public bool Cancel { get; set; }

            public string Code { get; set; }

            public bool RememberMe { get; set; }
        }
    }

    public interface IZohoTwoFactorResult
    {
        bool Cancel { get; }

        string Code { get; }

        bool RememberMe { get; }
    }
}
