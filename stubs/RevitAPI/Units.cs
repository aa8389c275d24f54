// Stand-in for the Revit API, not the real thing: the pre-2022 unit API (UnitType,
// DisplayUnitType, FormatOptions). Internal units are Revit's: feet, square feet, cubic feet and
// radians; the factors below are the real ones from those.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public class Units
	{
		private readonly Dictionary<UnitType, FormatOptions> _options = new Dictionary<UnitType, FormatOptions>();

		public Units(UnitSystem unitSystem)
		{
			bool metric = unitSystem == UnitSystem.Metric;
			_options[UnitType.UT_Length] = metric ? new FormatOptions(DisplayUnitType.DUT_MILLIMETERS) : new FormatOptions(DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
			_options[UnitType.UT_Area] = metric ? new FormatOptions(DisplayUnitType.DUT_SQUARE_METERS, UnitSymbolType.UST_M_SUP_2) : new FormatOptions(DisplayUnitType.DUT_SQUARE_FEET, UnitSymbolType.UST_SF);
			_options[UnitType.UT_Volume] = metric ? new FormatOptions(DisplayUnitType.DUT_CUBIC_METERS, UnitSymbolType.UST_M_SUP_3) : new FormatOptions(DisplayUnitType.DUT_CUBIC_FEET, UnitSymbolType.UST_CF);
			_options[UnitType.UT_Currency] = new FormatOptions(DisplayUnitType.DUT_CURRENCY);
		}

		/// <summary>
		/// Only the four unit types the constructor fills have options here, and any other throws,
		/// while Revit's Units give format options for every unit type.
		/// </summary>
		public FormatOptions GetFormatOptions(UnitType unitType)
		{
			if(!_options.TryGetValue(unitType, out FormatOptions fo))
				throw new ArgumentException("The unit type has no format options.", nameof(unitType));
			return new FormatOptions(fo.DisplayUnits, fo.UnitSymbol);
		}
	}

	public class FormatOptions
	{
		public FormatOptions(DisplayUnitType displayUnits) : this(displayUnits, UnitSymbolType.UST_NONE) { }
		internal FormatOptions(DisplayUnitType displayUnits, UnitSymbolType unitSymbol)
		{
			DisplayUnits = displayUnits;
			UnitSymbol = unitSymbol;
		}

		public DisplayUnitType DisplayUnits { get; }
		public UnitSymbolType UnitSymbol { get; }

		public bool CanHaveUnitSymbol()
		{
			switch(DisplayUnits) {
				case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
				case DisplayUnitType.DUT_CURRENCY:
					return false;
				default:
					return true;
			}
		}
	}

	public static class UnitUtils
	{
		private const double M = 0.3048;

		/// <summary>How many display units one internal unit (foot, square foot, cubic foot, radian) is.</summary>
		private static double Factor(DisplayUnitType dut)
		{
			switch(dut) {
				case DisplayUnitType.DUT_METERS: return M;
				case DisplayUnitType.DUT_MILLIMETERS: return M * 1000;
				case DisplayUnitType.DUT_DECIMAL_FEET: return 1;
				case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES: return 1;
				case DisplayUnitType.DUT_DECIMAL_INCHES: return 12;
				case DisplayUnitType.DUT_SQUARE_FEET: return 1;
				case DisplayUnitType.DUT_SQUARE_METERS: return M * M;
				case DisplayUnitType.DUT_CUBIC_FEET: return 1;
				case DisplayUnitType.DUT_CUBIC_METERS: return M * M * M;
				case DisplayUnitType.DUT_CURRENCY:
					return 1;
				default:
					throw new ArgumentException("The display unit type is not valid for conversion.", nameof(dut));
			}
		}

		public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => value * Factor(displayUnit);
	}

	public static class LabelUtils
	{
		public static string GetLabelFor(UnitSymbolType symbol)
		{
			switch(symbol) {
				case UnitSymbolType.UST_SF: return "SF";
				case UnitSymbolType.UST_M_SUP_2: return "m²";
				case UnitSymbolType.UST_CF: return "CF";
				case UnitSymbolType.UST_M_SUP_3: return "m³";
				default: return string.Empty;
			}
		}
	}
}
