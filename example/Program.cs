using System;
using System.Linq;
using System.Reflection;
using Test2;

// Chama o metodo estatico publico de UCBioIntegracao pelo nome, como um programa chamador:
// example.exe METODO [ARG...]; cada argumento vira o tipo do parametro (byte[] como hex).
class Program
{
    static int Main(string[] args)
    {
        MethodInfo method = args.Length == 0 ? null : typeof(UCBioIntegracao).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Length == args.Length - 1);
        if (method == null)
        {
            Console.Error.WriteLine("uso: example.exe METODO [ARG...]");
            return 2;
        }
        object[] values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(byte[])
            ? UCBioIntegracao.StringToByteArray(args[i + 1])
            : Convert.ChangeType(args[i + 1], p.ParameterType)).ToArray();
        object result = method.Invoke(null, values);
        Console.WriteLine(result is byte[] ? BitConverter.ToString((byte[])result).Replace("-", "") : result);
        return 0;
    }
}
