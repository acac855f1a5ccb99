/*
 * Splits raw IEEE, IBM and VAX floating-point bytes into sign, exponent and fraction fields,
 * returned through ref parameters with no bias or scaling applied. IEEE and IBM bytes are read in
 * order when Common.Endian is BigEndian and reversed otherwise, so b0 is the most significant byte
 * in both cases. VAX uses a fixed word-swapped order. Callers must pass at least 4 or 8 bytes.
 */
namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    internal static class GlobalMembersByte2SEF
    {
        internal static void SingleByte2SEF(FloatType floatType, byte[] bytes, ref byte S, ref int E, ref uint F)
        {
            byte b0;
            byte b1;
            byte b2;
            byte b3;

            // There is no default branch, so a type not handled here, such as a double type,
            // leaves S, E and F unchanged.
            switch (floatType)
            {

                //See documentation for explanation
             case FloatType.IeeeSingleFloat:
     
                            // The fields are 1 sign bit, an 8-bit exponent from the low 7 bits of
                            // b0 and the top bit of b1, and a 23-bit fraction. For example, 3F 80
                            // 00 00 gives S=0, E=127, F=0.
                            if (Common.Endian == XptHelper.Endian.BigEndian)
                            {
                                b0 = bytes[0];
                                b1 = bytes[1];
                                b2 = bytes[2];
                                b3 = bytes[3];
                            }
                            else
                            {
                                b0 = bytes[3];
                                b1 = bytes[2];
                                b2 = bytes[1];
                                b3 = bytes[0];
                            }
                            // Sign bit
                            S = (byte)((b0 & 128) >> 7);
                            // Exponent
                            E = ((b0 & 127) << 1) + ((b1 & 128) >> 7);
                            // Fraction
                            F =  (uint)(((uint)(b1 & 127) << 16) + (b2 << 8) + b3) ;
                            break;
                        
     
            // The IBM layout has a 7-bit exponent in b0 and a full 24-bit fraction in b1..b3. For
            // example, 41 10 00 00 gives S=0, E=65, F=0x100000.
            case FloatType.IbmSingleFloat:
                if (Common.Endian == Endian.BigEndian)
                {
                    b0 = bytes[0];
                    b1 = bytes[1];
                    b2 = bytes[2];
                    b3 = bytes[3];
                }
                else
                {
                    b0 = bytes[3];
                    b1 = bytes[2];
                    b2 = bytes[1];
                    b3 = bytes[0];
                }
                // Sign bit
                S = (byte)((b0 & 128) >> 7);
                // Exponent
                E = (b0 & 127);
                // Fraction
                F =  (uint)(((uint)(b1) << 16) + (b2 << 8) + b3) ;
                break;
            

 
        // The stored bytes are read with each pair swapped, and Common.Endian is ignored. For
        // example, 80 40 00 00 yields b0=0x40 and b1=0x80, giving E=129 and F=0.
        case FloatType.VaxSingleFloat:
                b0 = bytes[1];
                b1 = bytes[0];
                b2 = bytes[3];
                b3 = bytes[2];
                // Sign bit
                S = (byte)((b0 & 128) >> 7);
                // Exponent
                E = ((b0 & 127) << 1) + ((b1 & 128) >> 7);
                // Fraction
                F =  (uint)(((uint)(b1 & 127) << 16) + (b2 << 8) + b3);
                break;
          

            }
        }

        /// <summary>
        /// L1 holds the high part of the fraction and L2 the low 32 bits from b4..b7. The mixed
        /// uint and int sum is cast back to uint, so 80 00 00 01 in b4..b7 gives L2=0x80000001.
        /// </summary>
        internal static void DoubleByte2SEF(FloatType FloatType, byte[] bytes, ref byte S, ref int E, ref uint L1, ref uint L2)
        {
            byte b0;
            byte b1;
            byte b2;
            byte b3;
            byte b4;
            byte b5;
            byte b6;
            byte b7;

            switch (FloatType)
            {

                //See documentation for explanation
                
           case XptHelper.FloatType.IeeeDoubleFloat:
                
                        // The 11-bit exponent comes from b0 and the high nibble of b1, followed by
                        // a 20-bit L1. For example, 3F F0 00 00 00 00 00 00 gives E=1023, L1=0,
                        // L2=0.
                        if (Common.Endian == Endian.BigEndian)
                        {
                            b0 = bytes[0];
                            b1 = bytes[1];
                            b2 = bytes[2];
                            b3 = bytes[3];
                            b4 = bytes[4];
                            b5 = bytes[5];
                            b6 = bytes[6];
                            b7 = bytes[7];
                        }
                        else
                        {
                            b0 = bytes[7];
                            b1 = bytes[6];
                            b2 = bytes[5];
                            b3 = bytes[4];
                            b4 = bytes[3];
                            b5 = bytes[2];
                            b6 = bytes[1];
                            b7 = bytes[0];
                        }
                        // Sign bit
                        S = (byte)((b0 & 128) >> 7);
                        // Exponent
                        E = ((b0 & 127) << 4) + ((b1 & 240) >> 4);
                        // Fraction 1
                        L1 =  (uint)(((uint)(b1 & 15) << 16) + (b2 << 8) + b3) ;
                        // Fraction 2
                        L2 =  (uint)(((uint)(b4 << 24)) + ((int)b5 << 16) + ((int)b6 << 8) + b7) ;
                        break;
               
           // The exponent is 7 bits, as in IBM single. L1 takes 24 bits from b1..b3, so together
           // with L2 it forms a 56-bit fraction.
           case XptHelper.FloatType.IbmDoubleFloat:
                if (Common.Endian == Endian.BigEndian)
                {
                    b0 = bytes[0];
                    b1 = bytes[1];
                    b2 = bytes[2];
                    b3 = bytes[3];
                    b4 = bytes[4];
                    b5 = bytes[5];
                    b6 = bytes[6];
                    b7 = bytes[7];
                }
                else
                {
                    b0 = bytes[7];
                    b1 = bytes[6];
                    b2 = bytes[5];
                    b3 = bytes[4];
                    b4 = bytes[3];
                    b5 = bytes[2];
                    b6 = bytes[1];
                    b7 = bytes[0];
                }
                // Sign bit
                S = (byte)((b0 & 128) >> 7);
                // Exponent
                E = (b0 & 127);

                // Fraction 1
                L1 =  (uint)(((uint)(b1) << 16) + (b2 << 8) + b3);

                // Fraction 2
                L2 =  (uint)(((uint)(b4 << 24)) + ((int)b5 << 16) + ((int)b6 << 8) + b7) ;
                break;
            
        }
    }
}
}
