using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// The enumerations of the COBie settings and the helpers around them. Settings XML stores each
    /// value by its member name, so a member name must never change once written.
    /// </summary>
    public static class Enums
    {
        #region Enumerations
        /// <summary>
        /// Where the COBie identifiers come from.
        /// </summary>
        public enum IDStyle
        {
            GlobalId,
            RevitId,
            Mapped
        }

        /// <summary>
        /// Length unit of exported values. Default keeps the project's display unit.
        /// </summary>
        public enum LinearUnit
        {
            [Description("As Project")]
            Default,
            [Description("Feet")]
            Foot,
            [Description("Inches")]
            Inch,
            [Description("Meters")]
            meter,
            [Description("Millimeters")]
            mm
        }

        /// <summary>
        /// Area unit of exported values. Default keeps the project's display unit.
        /// </summary>
        public enum AreaUnit
        {
            [Description("As Project")]
            Default,
            [Description("Square Feet")]
            SqFt,
            [Description("Square Kilometers")]
            SqKM,
            [Description("Square Meters")]
            SqMeter,
            [Description("Square Miles")]
            SqMi
        }

        /// <summary>
        /// Volume unit of exported values. Default keeps the project's display unit.
        /// </summary>
        public enum VolumeUnit
        {
            [Description("As Project")]
            Default,
            [Description("Cubic Feet")]
            CubicFeet,
            [Description("Cubic Meters")]
            CubicMeter
        }

        /// <summary>
        /// The area measurement standard named in the facility data. Other takes its name from the
        /// measurement override text.
        /// </summary>
        public enum MeasurementStandards
        {
            [Description("BOMA")]
            BOMA,
            [Description("IPMS")]
            IPMS,
            [Description("RICS NRM")]
            NRM,
            [Description("Other")]
            Other
        }

        /// <summary>
        /// How several zones or systems of one element are written.
        /// </summary>
        public enum ListOptions
        {
            AsDelimitedList,
            AsUniqueLines
        }

        /// <summary>
        /// The source of one part of an exported name. NA adds nothing.
        /// </summary>
        public enum NameFields
        {
            [Description("n/a")]
            NA,
            [Description("Element ID")]
            ElementId,
            [Description("Family")]
            Family,
            [Description("GUID")]
            GUID,
            [Description("Level")]
            Level,
            [Description("Manual Text")]
            Manual,
            [Description("Mark")]
            Mark,
            [Description("Name")]
            Name,
            [Description("Number")]
            Number,
            [Description("Revit Category")]
            RevitCategory,
            [Description("System Classification")]
            SystemClassification,
            [Description("System Name")]
            SystemName,
            [Description("Type")]
            Type,
            [Description("Type Description")]
            TypeDescription,
            [Description("Type Mark")]
            TypeMark,
            [Description("Custom Parameter")]
            Custom
        }

        /// <summary>
        /// The element kind a naming configuration applies to.
        /// </summary>
        public enum NamingTypes
        {
            Spaces,
            Types,
            Components,
            Systems
        }

        /// <summary>
        /// Sources of the COBie category, tried in the chosen order.
        /// </summary>
        public enum PriorityOptions
        {
            [Description("Assembly Code (UniFormat)")]
            AssemblyCode_Uniformat,
            [Description("Classification Manager MasterFormat")]
            ClassificationManagerMasterformat,
            [Description("Classification Manager OmniClass 21")]
            ClassificationManagerOC21,
            [Description("Classification Manager OmniClass 22")]
            ClassificationManagerOC22,
            [Description("Classification Manager OmniClass 23")]
            ClassificationManagerOC23,
            [Description("Classification Manager UniFormat")]
            ClassificationManagerUniformat,
            [Description("Keynote")]
            Keynote,
            [Description("n/a")]
            NA,
            [Description("OmniClass")]
            OmniClass,
            [Description("Uniclass Pr")]
            UniclassPr,
            [Description("Uniclass EF")]
            UniclassEf
        }

        /// <summary>
        /// Sources of the system category. Every classification manager option starts with "CM".
        /// </summary>
        public enum SystemCategoryOptions
        {
            [Description("Leave Blank")]
            LeaveBlank,
            [Description("Classification Manager UniFormat")]
            CMUniFormat,
            [Description("Classification Manager Uniclass Ss")]
            CMUniclassSs,
            [Description("Classification Manager OmniClass 21")]
            CMOmniClass21
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The text shown for a value: its Description, or the member name when it has none.
        /// </summary>
        public static string GetDisplayValue(Enum value)
        {
            var member = value.GetType().GetField(value.ToString());
            if (member != null)
            {
                var attrs = (DescriptionAttribute[])member.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs.Length > 0)
                {
                    return attrs[0].Description;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// The category that older settings meant by OST_FabricationParts for parameter choices.
        /// </summary>
        public static BuiltInCategory GetFabricationHangerCategory()
        {
            return BuiltInCategory.OST_FabricationHangers;
        }

        /// <summary>
        /// The categories that replaced the single OST_FabricationParts category.
        /// </summary>
        public static List<BuiltInCategory> GetAllFabricationCategories()
        {
            return new List<BuiltInCategory>
            {
                BuiltInCategory.OST_FabricationHangers,
                BuiltInCategory.OST_FabricationDuctwork,
                BuiltInCategory.OST_FabricationPipework,
                BuiltInCategory.OST_FabricationContainment
            };
        }
        #endregion
    }
}
