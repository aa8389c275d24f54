using System;
using System.Reflection;
using System.Runtime.Serialization;
using AcCOBie;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Binds the type names the COBie toolkit wrote with BinaryFormatter to the types loaded here.
    /// Assemblies are matched by simple name only, so data written by any version of the
    /// toolkit binds, and the toolkit's types, generic arguments included (for example the
    /// Dictionary of COBieContact), resolve to the AcCOBie assembly loaded with this add-in.
    /// </summary>
    public class SimpleSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(typeName + ", " + assemblyName, FindAssembly, null, true);
        }

        private static Assembly FindAssembly(AssemblyName name)
        {
            Assembly toolkit = typeof(StoredCOBieContacts).Assembly;
            if (name.Name == toolkit.GetName().Name)
                return toolkit;
            return Assembly.Load(name.Name);
        }
    }
}
