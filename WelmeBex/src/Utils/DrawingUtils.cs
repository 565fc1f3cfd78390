/*
 * Finds the extreme points of graph data and turns the largest value into a rounded axis maximum
 * and a leading-digit count. GetMaxYaxisValue and NumberXAxisForDrawing both start from
 * GetMaxPointYaxis. Each divides the value by ten until one digit is left before the decimal
 * point.
 */
using System;
using System.Collections.Generic;
using WelmeBex.Database;
using WelmeBex.Models;

namespace WelmeBex.Utils
{
    public class DrawingUtils
    {
        public static GraphDatatPoint GetMaxPointYaxis(List<GraphDatatPoint> listData)
        {
            // A null or empty list yields a new GraphDatatPoint rather than null, unlike
            // GetMinPointYaxis.
            GraphDatatPoint result = new GraphDatatPoint();
            if (listData != null && listData.Count > 0)
            {
                result = listData[0];
                for (int i = 0; i < listData.Count; i++)
                {
                    if (result.Value < listData[i].Value)
                        result = listData[i];
                }
            }
            return result;
        }

        public static double GetMaxYaxisValue(List<GraphDatatPoint> listData)
        {
            double result = GetMaxPointYaxis(listData).Value;
            int times = 0;
            while (result >= 10)
            {
                result = result / 10;
                times++;
            }

            // Rounds the leading part up to the next half or whole number: 3.2 becomes 3.5 and 3.7
            // becomes 4. With times at 1, these end as 35 and 40.
            result = (result < (Math.Floor(result) + 0.5)) ? (Math.Floor(result) + 0.5) : (Math.Ceiling(result));
            while (times > 0)
            {
                result *= 10;
                times--;
            }
            
            return result;
        }

        public static int NumberXAxisForDrawing(List<GraphDatatPoint> listData)
        {
            double result = GetMaxPointYaxis(listData).Value;
            int times = 0;
            while (result >= 10)
            {
                result = result / 10;
                times++;
            }
            // Rounds the leading digit up and drops the power of ten, so 37 gives 4 and 370 also
            // gives 4.
            result = Math.Ceiling(result);
            return (int)result;
        }

		public GraphDatatPoint GetMinPointYaxis(List<GraphDatatPoint> listData)
		{
			GraphDatatPoint result = null;
			if (listData != null && listData.Count > 0)
			{
				result = listData[0];
				for (int i = 0; i < listData.Count; i++)
				{
					if (result.Value > listData[i].Value)
						result = listData[i];
				}
			}
			return result;
		}
    }
}
