using System;

namespace Rugs.XNet.Utility
{
    /// Class to perform various lossy data conversions.
    public static class LossyDataConvert
    {
        const float FLOAT_TO_BYTE_NORMAL = 255.0f;
        const float FLOAT_TO_BYTE_NORMAL_HALF = 127.0f;
        const float BYTE_TO_FLOAT_NORMAL = 1.0f / FLOAT_TO_BYTE_NORMAL;
        const float BYTE_TO_FLOAT_NORMAL_HALF = 1.0f / FLOAT_TO_BYTE_NORMAL_HALF;


        /// <summary>
        /// 	Convert the given normal float to a byte representation from 0f to 1f.
        /// </summary>
        public static byte PositiveNormalToByte(float f)
        {
            // Out-of-range input is only logged and still converted. The cast truncates, so 0.5
            // gives 127 (from 127.5).
            if (f < 0.0 || f > 1.0)
            {
                Result.LogOutput(Result.eLogType.kWarning, "PositiveNormalToByte called with invalid float range!", CoreBase.eModule.kAll);
            }
            return (byte)(FLOAT_TO_BYTE_NORMAL * f);
        }
        /// <summary>
        /// 	Convert the given normal float to a byte representation.
        /// </summary>
        public static byte NormalToByte(float f)
        {
            if (f < -1.0 || f > 1.0)
            {
                Result.LogOutput(Result.eLogType.kWarning, "NormalToByte called with invalid float range!", CoreBase.eModule.kAll);
            }
            // Maps -1..1 onto 0..254: -1 gives 0, 0 gives 127 and 1 gives 254. In-range input
            // never produces 255.
            return (byte)(FLOAT_TO_BYTE_NORMAL_HALF * f + FLOAT_TO_BYTE_NORMAL_HALF);
        }

        /// <summary>
        /// 	Convert the given byte to a normal float.
        /// </summary>
        public static float ByteToPositiveNormal(byte b)
        {
            // Inverse of PositiveNormalToByte: 255 gives 1.0 and 127 gives about 0.498.
            return BYTE_TO_FLOAT_NORMAL * b;
        }

        /// <summary>
        /// 	Convert the given byte to a normal float.
        /// </summary>
        public static float ByteToNormal(byte b)
        {
            // Inverse of NormalToByte: 0 gives -1, 127 gives 0 and 254 gives 1. A byte of 255
            // gives about 1.008.
            return BYTE_TO_FLOAT_NORMAL_HALF * b - 1.0f;
        }
    }
}
