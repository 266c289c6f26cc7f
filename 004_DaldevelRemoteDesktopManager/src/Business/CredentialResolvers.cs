using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialResolveParameters
    {
        public CredentialResolveParameters(Connection owner)
        {
            Owner = owner;
        }

        public CredentialResolveParameters(CredentialResolveParameters parameters, Connection owner)
            : this(owner)
        {
            CredentialResolveMode = parameters?.CredentialResolveMode ?? CredentialResolveMode.UseDefaultRule;
            Destination = parameters?.Destination ?? CredentialRepositoryDestination.Unknown;
        }

        public Connection Owner { get; }

        public CredentialResolveMode CredentialResolveMode { get; set; }

        public CredentialRepositoryDestination Destination { get; set; }
    }

    public class OpenConnectionParameter
    {
    }

    public class CredentialInfo
    {
        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string Description { get; set; }

        public string UPN { get; set; }

        public bool CanUseInsecure { get; set; }

        public bool CanUsePassword { get; set; }

        public bool CanViewPassword { get; set; }

        public string OTPKey { get; set; }

        public int OTPTimeStep { get; set; }

        public int OTPCodeSize { get; set; }

        public string OTPHashAlgorithm { get; set; }

        public string OTPAccountName { get; set; }

        public string OTPApplicationName { get; set; }

        public void FromOTPInfo(OTPInfo otpInfo)
        {
            if (otpInfo is null)
            {
                return;
            }
            OTPKey = otpInfo.Key;
            OTPTimeStep = otpInfo.TimeStep;
            OTPCodeSize = OtpHelper.FromOTPCodeSize(otpInfo.CodeSize);
            OTPHashAlgorithm = OtpHelper.FromOTPHashAlgorithm(otpInfo.HashAlgorithm);
            OTPAccountName = otpInfo.AccountName;
            OTPApplicationName = otpInfo.ApplicationName;
        }
    }

    /// <summary>
    /// Works out the user, domain and password that a credential entry (or a credential link) gives.
    /// </summary>
    public class CredentialResolver
    {
        public CredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
        {
            Engine = engine;
            Credentials = credentials;
        }

        protected ConnectionEngine Engine { get; }

        protected CredentialsConnection Credentials { get; }

        public string UserName { get; protected set; }

        public string Domain { get; protected set; }

        public string Password { get; protected set; }

        public string Description { get; protected set; }

        public string UPN { get; protected set; }

        public bool CanUseInsecure { get; protected set; }

        public bool CanUsePassword { get; protected set; } = true;

        public bool CanViewPassword { get; protected set; } = true;

        public OTPInfo OTPInfo { get; protected set; }

        public virtual bool HasPromptForCredentials(Connection connection)
        {
            return Credentials != null && (Credentials.PromptForPassword || Credentials.PromptForCredential);
        }

        public virtual void Resolve(Connection connection, Connection owner, bool resolveVariables)
        {
            UserName = Credentials.UserName;
            Domain = Credentials.Domain;
            Password = Credentials.Password;
            if (resolveVariables && connection != null)
            {
                UserName = VariableManager.ReplaceVariables(Engine, UserName, owner ?? connection);
                Domain = VariableManager.ReplaceVariables(Engine, Domain, owner ?? connection);
            }
            if (!string.IsNullOrEmpty(UserName) && UserName.Contains('@'))
            {
                UPN = UserName;
            }
            if (!string.IsNullOrEmpty(Credentials.OTPKey))
            {
                OTPInfo = new OTPInfo { Key = Credentials.OTPKey, TimeStep = Credentials.OTPTimeStep, CodeSize = Credentials.OTPCodeSize, HashAlgorithm = Credentials.OTPHashAlgorithm };
            }
        }
    }

    public class CredentialDefaultResolver : CredentialResolver
    {
        public CredentialDefaultResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }

    /// <summary>
    /// A credential kind kept by an outside password manager, which this machine can't reach: it gives nothing.
    /// </summary>
    public class CredentialUnavailableResolver : CredentialResolver
    {
        public CredentialUnavailableResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }

        public override void Resolve(Connection connection, Connection owner, bool resolveVariables)
        {
            LogManager.LogInfo($"The credentials of {connection?.Name} are kept by {Credentials.CredentialType}, which is not available here.");
        }
    }

    public class CredentialNoneResolver : CredentialResolver
    {
        public CredentialNoneResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }

        public override bool HasPromptForCredentials(Connection connection) => false;
    }

    /// <summary>
    /// The user's own credentials: asked for, as no personal vault is kept here.
    /// </summary>
    public class CredentialMyPersonalCredentialResolver : CredentialResolver
    {
        public CredentialMyPersonalCredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }

        public override bool HasPromptForCredentials(Connection connection) => true;
    }

    public class CredentialPersonalCredentialResolver : CredentialMyPersonalCredentialResolver
    {
        public CredentialPersonalCredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }

    public class CredentialPAMCredentialResolver : CredentialMyPersonalCredentialResolver
    {
        public CredentialPAMCredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }

    public class CredentialMyPrivilegedAccountResolver : CredentialMyPersonalCredentialResolver
    {
        public CredentialMyPrivilegedAccountResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }

    /// <summary>
    /// Takes the credentials of the folder that holds the entry (or of its parent entry), up the tree.
    /// </summary>
    public class CredentialInheritedResolver : CredentialResolver
    {
        public CredentialInheritedResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }

        protected virtual Connection FindSource(Connection connection)
        {
            string group = connection.IsGroupType(false) ? connection.ParentGroupName : connection.GroupMain;
            return Engine?.FindConnectionGroup(group, true);
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            Connection source = connection is null ? null : FindSource(connection);
            return source != null && ConnectionTypeManager.GetHostHasPromptForCredentials(Engine, source);
        }
    }

    public class CredentialParentResolver : CredentialInheritedResolver
    {
        public CredentialParentResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }

        protected override Connection FindSource(Connection connection)
        {
            return connection.IsSubConnection ? Engine?.FindConnection(connection.ParentID) : base.FindSource(connection);
        }
    }

    public class CredentialLinkedHostCredentialResolver : CredentialResolver
    {
        public CredentialLinkedHostCredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }
}
