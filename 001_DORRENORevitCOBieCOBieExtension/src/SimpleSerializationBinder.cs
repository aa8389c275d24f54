using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using AcCOBie;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Binds the type names the COBie toolkit wrote with BinaryFormatter to the types loaded here,
    /// matching assemblies by simple name so data written by any toolkit version binds. Only the
    /// types that make up the toolkit's stored contacts are bound; any other type in the data is
    /// refused, so a model's parameter cannot make the formatter build other objects.
    /// </summary>
    public class SimpleSerializationBinder : SerializationBinder
    {
        private static readonly Type[] ContactTypes =
        {
            typeof(StoredCOBieContacts), typeof(COBieContact), typeof(Dictionary<string, COBieContact>),
            typeof(KeyValuePair<string, COBieContact>), typeof(KeyValuePair<string, COBieContact>[]),
            EqualityComparer<string>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, FindAssembly, null, true);
            if (Array.IndexOf(ContactTypes, type) < 0)
                throw new SerializationException("The stored toolkit contacts hold a type that is not part of them: " + typeName);
            return type;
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
