/*
 * Plain value-type records that group the parameters of a measuring device, its outputs, its
 * display and each sensor, with no logic of their own. Fields left unset keep their defaults, so
 * strings and arrays start as null, numbers as zero and flags as false.
 */
using System;
using MesstechnikCommunication;
using System.IO.Ports;
using System.Windows;

namespace FeelConsumerTool
{
    public struct DeviceParameters_t
    { 
        public string st_lastCalibration;
        public string st_nextCalibration;
        public string st_softwareVersion;
        public string st_hardwareVersion;
        public string st_Sn;
        public string st_SnCustomer;
        public string st_TypKey;
        public int i32_partNumber;
        public bool b_AutoZeroing;
        public UInt32 ui32_AutoZeroingTime;
    }
    public struct OutputParameters_t
    {
        public bool isMounted;
        public string st_Unit;
        /// <summary>
        /// An array reference, so copying an OutputParameters_t copies only the reference, and both
        /// copies share and change the same array.
        /// </summary>
        public int[] i32Ar_MeassuringRange;
        public Sensor_List_t Sensor;
        public AnalogOutput_List_t Output;
    }

    public struct DisplayParameters_t
    {
        public InternalData_DisplayColors DisplayColors;
        public Sensor_List_t[] SensorOrder; 
    }
    public struct SensorParameters_t
    {
        public Sensor_List_t sensorTyp;
        public bool isActive;
        public float f_MessuredValue;
        public string st_BaseUnit;
        /// <summary>
        /// Like the customer range below, this is an array reference that stays shared when a
        /// SensorParameters_t value is copied.
        /// </summary>
        public float[] fAr_BaseMeassuringRange;
        public string st_CustomerUnit;
        public float[] fAr_CustomerMeassuringRange;
        public UInt32 ui32_TimeConstant;
        public float f_kFaktor;
        public float f_lowFlowSuppression;
        public float f_absPressure;
        public float f_Temperature;
        public float f_crossSectionalArea;
        public flowSensor_CalculationFormular_t e_CalculationFormular;
    }
}
