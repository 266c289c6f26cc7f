namespace Daldevel.Rdp
{
    public enum CredentialParsingBehaviour
    {
        None = 0,
        Mstsc = 1,

        AsIs = None,
        Simulate = Mstsc,
    }
}
