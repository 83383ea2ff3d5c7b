// Stand-in for Depends4Net.Types (Depends, AssemblyNode, Named), a .NET dependency lister from a
// library no registry serves. Only the members the program calls are here; the metadata is read
// with Mono.Cecil.
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace Depends4Net.Types
{
    public abstract class Named
    {
        /// <summary>The simple assembly name; null for a module without an assembly manifest.</summary>
        public string Name { get; protected set; }
    }

    /// <summary>One assembly: the file scanned, or one it references.</summary>
    public class AssemblyNode : Named
    {
        internal AssemblyNode(AssemblyNameReference name, ModuleDefinition module)
        {
            Name = name?.Name;
            AssemblyName = name == null ? null : new System.Reflection.AssemblyName(name.FullName);
            Location = module?.FileName;
            ImageRuntimeVersion = module?.RuntimeVersion;
        }

        public System.Reflection.AssemblyName AssemblyName { get; }
        /// <summary>The file the assembly was found in; null when it was not found.</summary>
        public string Location { get; }
        /// <summary>The runtime the assembly was built for, for example "v4.0.30319"; null when not found.</summary>
        public string ImageRuntimeVersion { get; }

        /// <summary>The assembly's full name, or its name where it has none; a grid cell shows it.</summary>
        public override string ToString() { return AssemblyName != null ? AssemblyName.FullName : Name; }
    }

    /// <summary>Lists a .NET file and the assemblies it references.</summary>
    public class Depends
    {
        private readonly List<AssemblyNode> _roots = new List<AssemblyNode>();
        private readonly List<AssemblyNode> _assemblies = new List<AssemblyNode>();

        public IEnumerable<AssemblyNode> RootAssemblies { get { return _roots; } }
        /// <summary>The assemblies the file references, in its metadata's order.</summary>
        public IEnumerable<AssemblyNode> Assemblies { get { return _assemblies; } }

        /// <summary>
        /// The path of the file to scan. Setting it reads the file; a file that is not .NET throws.
        /// A reference is looked up in the file's folder, then in the framework and the GAC.
        /// </summary>
        public string AssemblyName
        {
            set
            {
                _roots.Clear();
                _assemblies.Clear();
                using (var resolver = new DefaultAssemblyResolver())
                {
                    resolver.RemoveSearchDirectory(".");
                    resolver.RemoveSearchDirectory("bin");
                    resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(value)));
                    using (ModuleDefinition module = ModuleDefinition.ReadModule(value, new ReaderParameters { AssemblyResolver = resolver }))
                    {
                        _roots.Add(new AssemblyNode(module.Assembly?.Name, module));
                        foreach (AssemblyNameReference reference in module.AssemblyReferences)
                        {
                            AssemblyDefinition found = null;
                            try { found = resolver.Resolve(reference); }
                            catch (AssemblyResolutionException) { }
                            _assemblies.Add(new AssemblyNode(reference, found?.MainModule));
                        }
                    }
                }
            }
        }
    }
}
