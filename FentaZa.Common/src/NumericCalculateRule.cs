/*
 * Selects how a given number changes a base price; the values start at 1, so a default rule of 0
 * matches none of them.
 */
namespace FentaZa.Common
{
    /// <summary>
    /// 报价规则：1-等于、2-增加、3-增加%、4-减少、5-减少%
    /// </summary>
    public enum NumericCalculateRule
    {
        Equal = 1,
        Add = 2,
        PercentageAdd = 3,
        Subtract = 4,
        PercentageSubtract = 5
    }
}
