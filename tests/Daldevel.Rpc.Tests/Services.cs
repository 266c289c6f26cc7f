namespace Daldevel.Rpc.Tests
{
    public interface ICalc
    {
        string Name { get; set; }
        int Add(int a, int b);
        void Clear();
        int Divide(int a, int b);
        bool Repeat(int times, ref string text);
        bool Halve(ref int value, out int rest);
    }

    public interface IOther
    {
        string Who();
    }

    public interface IBell
    {
        void Ring(string text);
    }

    public interface IUnserved
    {
        int Ping();
    }

    public class Calc : ICalc
    {
        public string Name { get; set; } = "calc";
        public int Add(int a, int b) => a + b;
        public void Clear() => Name = "";
        public int Divide(int a, int b) => a / b;

        public bool Repeat(int times, ref string text)
        {
            text = string.Join(" ", Enumerable.Repeat(text, times));
            return times > 1;
        }

        public bool Halve(ref int value, out int rest)
        {
            rest = value % 2;
            value /= 2;
            return rest == 0;
        }
    }

    public class Other : IOther
    {
        public string Who() => "other";
    }

    public class Bell : IBell
    {
        public TaskCompletionSource<string> Rung { get; } = new();
        public void Ring(string text) => Rung.TrySetResult(text);
    }
}
