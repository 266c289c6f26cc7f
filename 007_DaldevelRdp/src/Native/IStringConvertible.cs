namespace Daldevel.Rdp.Native
{
    public interface IStringConvertible<T>
    {
        string ToStringRepresentation(T value);

        T FromStringRepresentation(string s);
    }
}
