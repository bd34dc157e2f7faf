using System;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace Mirror.Weaver
{
    /// <summary>
    /// Mirror names the user code of a remote call "UserCode_" + call + "__" + each parameter's type
    /// name joined by "__" (an array keeps its "[]", which C# can't declare). The stand-in declares
    /// such methods with a C# name; this renames them in the built assembly to Mirror's name.
    /// Usage: MirrorWeaver ASSEMBLY.dll (rewritten in place, with its .pdb; run again, it changes nothing).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1) { Console.Error.WriteLine("usage: MirrorWeaver ASSEMBLY.dll"); return 2; }
            string path = args[0];
            bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            int renamed = 0;
            using (var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)),
                       new ReaderParameters { ReadSymbols = symbols, AssemblyResolver = resolver,
                           SymbolStream = symbols ? new MemoryStream(File.ReadAllBytes(Path.ChangeExtension(path, ".pdb"))) : null }))
            {
                foreach (TypeDefinition type in module.GetTypes())
                    foreach (MethodDefinition method in type.Methods)
                    {
                        int cut = method.Name.IndexOf("__", StringComparison.Ordinal);
                        if (!method.Name.StartsWith("UserCode_", StringComparison.Ordinal) || cut < 0) continue;
                        string woven = method.Name.Substring(0, cut) + "__" +
                            string.Join("__", method.Parameters.Select(p => p.ParameterType.Name));
                        if (woven == method.Name) continue;
                        Console.WriteLine($"MirrorWeaver: {type.FullName}.{method.Name} -> {woven}");
                        method.Name = woven;
                        renamed++;
                    }
                if (renamed == 0) return 0;
                module.Write(path, new WriterParameters { WriteSymbols = symbols });
            }
            return 0;
        }
    }
}
