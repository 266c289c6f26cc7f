// What the example serves and calls. Generated proxies need the interfaces in a namespace.
using Daldevel.Rpc.Rpc;

namespace Daldevel.Rpc.Example
{
    public interface ICalculator
    {
        string Name { get; set; }
        int Add(int a, int b);
        int Divide(int a, int b);
        bool Greet(int times, ref string text);
        void Reset();
        void Ring(string text);
    }

    public interface IBell
    {
        void Ring(string text);
    }

    public class Calculator(Server server) : ICalculator
    {
        public string Name { get; set; } = "calculator";
        public int Add(int a, int b) => a + b;
        public int Divide(int a, int b) => a / b;

        public bool Greet(int times, ref string text)
        {
            text = string.Join(" ", Enumerable.Repeat($"hello {text}", times));
            return times > 0;
        }

        public void Reset() => Name = "calculator";

        public void Ring(string text) => server.InstanciateProxy<IBell>().Ring($"{Name}: {text}");
    }

    public class Bell : IBell
    {
        public void Ring(string text) => Console.WriteLine($"ring: {text}");
    }
}
