/*
 * Maps a headstage slot index to three hardware IDs for gyro and three for acceleration. Slot n
 * gets 145+3n..147+3n for gyro and 157+3n..159+3n for acceleration, so slots 0 to 3 fill 145..168
 * without overlap, and any other index gives an empty list.
 */
using System.Collections.Generic;

namespace Branelor.DeviceTools
{
    public class W2100ImuType
    {
        // IMU Signal Generator ID list
        public static List<int>  GetGyroHwIDsForHeadstageSlot(int slotIndex)
        {
            // Each call builds a new list, so callers can change the result without affecting
            // later calls.
            switch (slotIndex)
            {
                case 0:
                {
                    return new List<int>() {145,146,147};
                }
                case 1:
                {
                    return new List<int>() { 148,149,150};
                }
                case 2:
                {
                    return new List<int>() { 151,152,153};
                }
                case 3:
                {
                    return new List<int>() { 154,155,156};
                }
                // Negative or larger slot indexes end up here and return an empty list rather than
                // throwing.
                default:
                {
                    return new List<int>();
                }
            }
        }
        
        public static List<int>  GetAccelerationHwIDsForHeadstageSlot(int slotIndex)
        {
            switch (slotIndex)
            {
                case 0:
                {
                    return new List<int>() {157,158,159};
                }
                case 1:
                {
                    return new List<int>() { 160,161,162};
                }
                case 2:
                {
                    return new List<int>() { 163,164,165};
                }
                case 3:
                {
                    return new List<int>() { 166,167,168};
                }
                default:
                {
                    return new List<int>();
                }
            }
        }
    }
}
