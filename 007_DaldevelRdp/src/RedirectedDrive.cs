/*
 * A plain, mutable pair of Name and Path strings, with no validation.
 */
namespace Daldevel.Rdp
{
    public class RedirectedDrive
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
