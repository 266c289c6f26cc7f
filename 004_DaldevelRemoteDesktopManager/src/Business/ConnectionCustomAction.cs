namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An action that an entry offers besides opening it: here copying one of its fields to the clipboard.
    /// </summary>
    public class ConnectionCustomAction
    {
        public ConnectionCustomAction(string name, string fieldName, bool isSensitive)
        {
            Name = name;
            FieldName = fieldName;
            IsSensitive = isSensitive;
        }

        public string Name { get; }

        public string FieldName { get; }

        public bool IsSensitive { get; }
    }
}
