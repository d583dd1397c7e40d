using System;

namespace FentaZa.Common
{
    /// <summary>
    /// 数值型辅助类
    /// </summary>
    public class NumericHelper
    {
        #region get int
        /// <summary>
        /// 取得指定范围内的值
        /// </summary>
        /// <param name="input"></param>
        /// <param name="minvalue"></param>
        /// <param name="maxvalue"></param>
        /// <returns></returns>
        public static int GetInt(int input, int minvalue, int maxvalue)
        {
            // The lower bound is checked first, so when minvalue exceeds maxvalue, an input below
            // minvalue returns minvalue.
            if (input < minvalue)
                input = minvalue;
            else if (input > maxvalue)
                input = maxvalue;
            return input;
        }
        /// <summary>
        /// 尝试解析字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int TryGetInt32(string str, int defaultValue)
        {
            int result = defaultValue;
            // TryParse sets result to 0 on failure, so the default has to be restored here. A null
            // or empty str also returns defaultValue.
            if (!int.TryParse(str, out result))
                result = defaultValue;
            return result;
        }
        #endregion




        #region 尝试获取decimal
        /// <summary>
        /// 尝试解析字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static decimal TryGetDecimal(string str)
        {
            decimal result = 0;
            // This parses with the current culture. On failure, including null, the result is 0.
            decimal.TryParse(str, out result);
            return result;
        }
        #endregion

        #region 随机函数
        static readonly Random _random = new Random();

        /// <summary>
        /// 获取一个随机数
        /// </summary>
        /// <returns></returns>
        public static double GetRandomDouble()
        {
            // The result lies in the range [0, 1). One generator serves every call, since
            // generators made in quick succession can share a clock seed.
            lock (_random)
                return _random.NextDouble();
        }
        #endregion

        #region 浮动

        /// <summary>
        /// 浮动
        /// </summary>
        /// <param name="baseNumber"></param>
        /// <param name="rule"></param>
        /// <param name="seed"></param>
        /// <returns></returns>
        public static decimal Calculate(decimal baseNumber, NumericCalculateRule rule, decimal seed)
        {
            // Rules not listed leave baseNumber unchanged. The percent rules treat seed as a
            // percentage: base 10 with seed 20 gives 12 when adding and 8 when subtracting.
            decimal result = baseNumber;
            //报价规则：空-不变、1-等于、2-增加、3-增加%、4-减少、5-减少%、
            switch (rule)
            {
                case NumericCalculateRule.Equal://1-等于
                    result = seed;
                    break;
                case NumericCalculateRule.Add: //2-增加
                    result += seed;
                    break;
                case NumericCalculateRule.PercentageAdd://3-增加%
                    result *= (1 + seed / 100);
                    break;
                case NumericCalculateRule.Subtract://4-减少
                    result -= seed;
                    break;
                case NumericCalculateRule.PercentageSubtract://5-减少%
                    result *= (1 - seed / 100);
                    break;
            }
            return result;
        }
        #endregion
    }
}
