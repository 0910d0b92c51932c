/*
 * Converts measured values between unit texts: pressure units, flow units derived from pressure
 * through a k-factor, humidity, temperature and VOC. convertUnit works in two stages. The source
 * unit first brings the value to a common base: a factor to pascal for pressure, a squared
 * pressure-like value for flow, or °C for temperature. The target unit then turns that base into
 * the result. Unit texts are compared exactly and case-sensitively, so device texts may need
 * AsciiToUnitText first. Helpers compute air density, a flow rate from differential pressure, and
 * volume flow from rate and area.
 */
using System;

namespace FeelConsumerTool
{
    class UnitConverter
    {
        //---------------------------------------------------------------------
        //Unterstützte Einheiten:
        //---------------------------------------------------------------------
        //Druck/Strömungsgeschwindigkeit:
        private const string st_Pressure_Pa = "Pa";
        private const string st_Pressure_hPa = "hPa";
        private const string st_Pressure_kPa = "kPa";
        private const string st_Pressure_mbar = "mbar";
        private const string st_Pressure_bar = "bar";
        private const string st_Pressure_psi = "psi";
        /// <summary>
        /// Spelled with a lowercase o, so the text mmH2O does not match.
        /// </summary>
        private const string st_Pressure_mmH20 = "mmH2o";
        private const string st_Pressure_l_s = "l/s";
        private const string st_Pressure_l_min = "l/min";
        private const string st_Pressure_m3_h = "m^3/h";

        //CO2
        private const string st_CO2_ppm = "ppm";

        //Feuchte
        private const string st_Humidity_rH_c = @"%rH";
        /// <summary>
        /// Uses the superscript ³ character, as produced by AsciiToUnitText, while st_Pressure_m3_h
        /// uses the ^3 form.
        /// </summary>
        private const string st_Humidity_g_m3 = "g/m³";
        private const string st_Humidity_kJ_kg = "kj/kg";

        //Temperatur
        private const string st_Temperature_K = "°K";
        private const string st_Temperature_C = "°C";
        private const string st_Temperature_F = "°F";

        // VOC
        private const string st_VOC_Index = "voc";
        private const string st_VOC_Index_c = "VOC";
        /// <summary>
        /// Turns a device unit text into display form: NUL padding is removed, deg becomes ° and ^3
        /// becomes ³, so degC with trailing NULs gives °C and m^3/h gives m³/h.
        /// </summary>
        public static string AsciiToUnitText(string st_AsciiText)
        {
            return st_AsciiText.Replace("\0", "").Replace("deg", "°").Replace("^3", "³");
        }

        /// <summary>
        /// Reverse replacement for sending units back; NUL padding is not restored, so °C becomes
        /// degC.
        /// </summary>
        public static string UnitToAsciiText(string st_UnitText)
        {
            return st_UnitText.Replace("°", "deg").Replace("³", "^3");
        }

        /// <summary>
        /// d_kFaktor is only used when a unit is a flow unit; with its default of 0, a flow source
        /// unit divides by zero. An unknown source text leaves the value and the factor unchanged,
        /// and an unknown target text returns the stage-one value as it is.
        /// </summary>
        public static double convertUnit(double d_value, string st_oldUnit, string st_newUnit, double d_kFaktor = 0)
        {
            // d_Converter carries the source pressure unit's factor to pascal and is applied only
            // in the target stage; d_DeConverter is the target's factor from pascal.
            double d_ReturnValue = d_value;
            double d_DeConverter = 1;
            double d_Converter = 1;

            //Druck und Feuchte Converter
            if (st_Pressure_Pa == st_oldUnit) d_Converter = 1;
            else if (st_Pressure_hPa == st_oldUnit) d_Converter = 100;
            else if (st_Pressure_kPa == st_oldUnit) d_Converter = 1000;
            else if (st_Pressure_mbar == st_oldUnit) d_Converter = 100;
            else if (st_Pressure_bar == st_oldUnit) d_Converter = 100000;
            else if (st_Pressure_mmH20 == st_oldUnit) d_Converter = 9.80392156862745098;
            else if (st_Pressure_psi == st_oldUnit) d_Converter = 6896.55172413793103;
            //Flow DeConverter
            else if (st_Pressure_l_s == st_oldUnit)
            {
                // Flow source: divide by k, scale to m³/h, then square to get back the
                // pressure-like value the flow came from, negating the square to keep the sign;
                // with k 2, 5 l/s gives (5 / 2 * 3.6)^2 = 81.
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor * 3600 / 1000) * (d_ReturnValue / d_kFaktor * 3600 / 1000)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor * 3600 / 1000) * (d_ReturnValue / d_kFaktor * 3600 / 1000);
            }
            else if (st_Pressure_l_min == st_oldUnit)
            {
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor * 60 / 1000) * (d_ReturnValue / d_kFaktor * 60 / 1000)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor * 60 / 1000) * (d_ReturnValue / d_kFaktor * 60 / 1000);
            }
            else if ("l/h" == st_oldUnit)
            {
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor / 1000) * (d_ReturnValue / d_kFaktor / 1000)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor / 1000) * (d_ReturnValue / d_kFaktor / 1000);
            }
            else if (st_Pressure_m3_h == st_oldUnit || "m³/h" == st_oldUnit)
            {
                // m³/h is the base flow unit, so the value is only divided by k before squaring;
                // 10 with k 2 gives 25.
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor) * (d_ReturnValue / d_kFaktor)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor) * (d_ReturnValue / d_kFaktor);
            }
            else if ("m^3/min" == st_oldUnit || "m³/min" == st_oldUnit)
            {
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor * 60) * (d_ReturnValue / d_kFaktor * 60)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor * 60) * (d_ReturnValue / d_kFaktor * 60);
            }
            else if ("m^3/s" == st_oldUnit || "m³/s" == st_oldUnit)
            {
                if (d_ReturnValue < 0)
                    d_ReturnValue = ((d_ReturnValue / d_kFaktor * 3600) * (d_ReturnValue / d_kFaktor * 3600)) * -1;
                else
                    d_ReturnValue = (d_ReturnValue / d_kFaktor * 3600) * (d_ReturnValue / d_kFaktor * 3600);
            }
            //Humidity DeConverter
            else if (st_Humidity_rH_c == st_oldUnit) { }
            else if (st_Humidity_g_m3 == st_oldUnit) { }
            else if (st_Humidity_kJ_kg == st_oldUnit) { }
            //Temperature DeConverter
            else if (st_Temperature_K == st_oldUnit) d_ReturnValue = d_ReturnValue - 273.15;
            else if (st_Temperature_C == st_oldUnit) { }
            else if (st_Temperature_F == st_oldUnit) d_ReturnValue = 5 * (d_ReturnValue - 32) / 9;
            //VOC DeConverter
            else if (st_VOC_Index == st_oldUnit) { }

            //Converter
            //Druck und Feuchte Converter
            if (st_Pressure_Pa == st_newUnit)
            {
                // Pressure target: scale by the source factor to pascal, then by the target factor
                // from pascal, e.g. 2 bar to mbar is 2 * 100000 * 0.01 = 2000. A flow or
                // temperature source keeps factor 1, so its stage-one value is scaled as if it
                // were in pascal.
                d_DeConverter = 1;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_hPa == st_newUnit)
            {
                d_DeConverter = 0.01;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_kPa == st_newUnit)
            {
                d_DeConverter = 0.001;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_mbar == st_newUnit)
            {
                d_DeConverter = 0.01;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_bar == st_newUnit)
            {
                d_DeConverter = 0.00001;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_mmH20 == st_newUnit)
            {
                // The factors here are reciprocals of the source factors above (1 / 0.102 =
                // 9.8039..., 1 / 0.000145 = 6896.55...), so psi to Pa and back returns the input
                // apart from floating-point rounding.
                d_DeConverter = 0.102;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }
            else if (st_Pressure_psi == st_newUnit)
            {
                d_DeConverter = 0.000145;
                d_ReturnValue = d_ReturnValue * d_Converter * d_DeConverter;
            }

            //Converter
            else if (st_Pressure_l_s == st_newUnit)
            {
                // Flow target: the magnitude is multiplied by the source pressure factor,
                // square-rooted, multiplied by k and scaled from m³/h to l/s, and then the sign is
                // restored. Continuing the example, 81 with k 2 gives 2 * 9 * 1000 / 3600 = 5 l/s,
                // so a flow converts back to itself.
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }

                // The float cast rounds the result to single precision even though the method
                // returns double.
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter) * 1000 / 3600);

                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            else if (st_Pressure_l_min == st_newUnit)
            {
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter) * 1000 / 60);
                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            else if ("l/h" == st_newUnit)
            {
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter) * 1000);
                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            else if (st_Pressure_m3_h == st_newUnit || "m³/h" == st_newUnit)
            {
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }
                // From a pressure source the factor matters: 100 mbar with k 3 gives 3 * sqrt(100
                // * 100) = 300 m³/h.
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter));
                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            else if ("m^3/min" == st_newUnit || "m³/min" == st_newUnit)
            {
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter) / 60);
                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            else if ("m^3/s" == st_newUnit || "m³/s" == st_newUnit)
            {
                bool b_isMinus = false;
                if (d_ReturnValue < 0)
                {
                    b_isMinus = true;
                    d_ReturnValue = d_ReturnValue * -1;
                }
                d_ReturnValue = (float)(d_kFaktor * Math.Sqrt(d_ReturnValue * d_Converter) / 3600);
                if (b_isMinus)
                    d_ReturnValue = d_ReturnValue * -1;
            }
            //Humidity Converter
            else if (st_Humidity_rH_c == st_newUnit) { }
            else if (st_Humidity_g_m3 == st_newUnit) d_ReturnValue = d_ReturnValue * 1.5;
            else if (st_Humidity_kJ_kg == st_newUnit) d_ReturnValue = d_ReturnValue * 4.5 - 50;

            ////Temperature Converter
            else if (st_Temperature_K == st_newUnit) d_ReturnValue = d_ReturnValue + 273.15;
            else if (st_Temperature_C == st_newUnit) { }
            else if (st_Temperature_F == st_newUnit) d_ReturnValue = d_ReturnValue * 1.8 + 32;

            ////VOC Converter
            else if (st_VOC_Index == st_newUnit) { }

            // Humidity targets scale the value as it arrives, because no humidity source is
            // converted first: 50 %rH gives 75 as g/m³ and 175 as kj/kg. Temperature passes
            // through °C, e.g. 212 °F becomes 100 in stage one and 373.15 as °K.
            return d_ReturnValue;
        }

        /// <summary>
        /// Ideal-gas density p / (287 * T), with T as the temperature plus 273; e.g. 101325 Pa at
        /// 20 °C gives 101325 / (287 * 293) ≈ 1.205. At -273 the divisor is zero and float division
        /// gives infinity.
        /// </summary>
        public static float calculateAirDensity(float f_absAirPressure, float f_Temperature)
        {
            return (f_absAirPressure / (287 * (273 + f_Temperature)));
        }

        /// <summary>
        /// Multiplies k by sqrt(2 * differential pressure / density); k 1, density 1.2 and pressure
        /// 60 give sqrt(100) = 10. A negative differential pressure makes Math.Sqrt return NaN.
        /// </summary>
        public static float calculateFlowRate(float f_kFaktor, float f_AirDensity, float f_differentialPressure)
        {
            return (float)(f_kFaktor * Math.Sqrt(2 * f_differentialPressure / f_AirDensity));
        }
        /// <summary>
        /// Multiplies rate by area and scales for the unit: l/s divides by 1000, l/min uses 60 /
        /// 1000, l/h 3.6, m³/h 3600, m³/min 60 and m³/s 1. Only the ³ spellings are recognised, not
        /// ^3, and any other unit leaves the result 0.
        /// </summary>
        public static float calculateFlow(float f_FlowRate, float f_Area, string s_newUnit)
        {
            float f_returnValue = 0;
            double d_returnValue = 0;


            if (s_newUnit == st_Pressure_l_s)
            {
                d_returnValue = f_FlowRate * f_Area / 1000;
            }
            else if (s_newUnit == st_Pressure_l_min)
            {
                d_returnValue = f_FlowRate * f_Area * 60 / 1000;
            }
            else if (s_newUnit == "l/h")
            {
                d_returnValue = f_FlowRate * f_Area * 3.6;
            }
            else if (s_newUnit == "m³/h")
            {
                d_returnValue = f_FlowRate * f_Area * 3600;
            }
            else if (s_newUnit == "m³/s")
            {
                d_returnValue = f_FlowRate * f_Area;
            }
            else if (s_newUnit == "m³/min")
            {
                d_returnValue = f_FlowRate * f_Area * 60;
            }

            // Results of 10000 or more are reported as 99999. NaN also fails this test and becomes
            // 99999, while negative values pass; rate 2 and area 0.5 in m³/min give 60.
            if (d_returnValue < 10000)
                f_returnValue = (float)d_returnValue;
            else
                f_returnValue = 99999;

            return f_returnValue;
        }
    }
}
