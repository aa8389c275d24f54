using System;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.UI;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Link to a classification manager add-in loaded in the same Revit session: connected when
    /// it offers a public static string GetContactClassification(UIApplication).
    /// </summary>
    public static class CMBridge
    {
        private const string CMAssemblyName = "ClassificationManager";
        private const string CMMethodName = "GetContactClassification";

        public static bool HasClassificationManagerConnection
        {
            get { return FindPicker() != null; }
        }

        /// <summary>
        /// Tells what the classification picker does, or why it is disabled.
        /// </summary>
        public static string ConnectionFeedback
        {
            get
            {
                if (FindAssembly() == null)
                    return "No classification manager add-in is loaded in Revit, so a classification cannot be picked; type it in instead.";
                if (FindPicker() == null)
                    return "The loaded classification manager add-in does not offer contact classifications; type the classification in instead.";
                return "Pick a classification from the classification manager.";
            }
        }

        /// <summary>
        /// Returns the classification picked in the classification manager, or an empty string
        /// when there is no connection or nothing was picked.
        /// </summary>
        public static string GetContactClassification(UIApplication app)
        {
            MethodInfo picker = FindPicker();
            if (picker == null)
                return string.Empty;
            return picker.Invoke(null, new object[] { app }) as string ?? string.Empty;
        }

        private static Assembly FindAssembly()
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == CMAssemblyName);
        }

        private static MethodInfo FindPicker()
        {
            Assembly cm = FindAssembly();
            if (cm == null)
                return null;
            return cm.GetExportedTypes()
                .Select(t => t.GetMethod(CMMethodName, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(UIApplication) }, null))
                .FirstOrDefault(m => m != null && m.ReturnType == typeof(string));
        }
    }
}
