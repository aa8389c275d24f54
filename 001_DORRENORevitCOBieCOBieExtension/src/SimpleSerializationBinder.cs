using System;
using System.Reflection;
using System.Runtime.Serialization;
using AcCOBie;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Binds the type names the COBie toolkit wrote with BinaryFormatter to the types loaded here,
    /// matching assemblies by simple name so data written by any toolkit version binds.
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
