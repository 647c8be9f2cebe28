using System;
using System.Linq;
using System.Text;
using NLog;

namespace DraveRo.Common
{
    public class GlobalClass
    {
        #region Number Format Methods
        /// <summary>
        /// Formats the number by removing unnecessary characters 
        /// from the given number
        /// </summary>
        /// <param name="number"></param>
        public static void FormatNumber(ref string number)
        {
            // Trims, then strips parentheses, dashes and inner spaces; e.g. " (555) 123-4567 "
            // becomes "5551234567". Other characters such as dots or letters are kept, so
            // IsValidNumber can reject them later.
            number = number.Trim().Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
        }

        /// <summary>
        /// Valdation only for C2C and C2P 
        /// [semi colon seperated] phone formats 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="msg"></param>
        /// <param name="intNumber"></param>
        /// <returns></returns>
        public static bool FormatCheck(string text, StringBuilder msg, StringBuilder intNumber)
        {
            // Line breaks are removed before splitting, so a number wrapped across lines is joined
            // back together. Empty entries from doubled or trailing semicolons are skipped.
            string[] nums = text.Replace("\r", "").Replace("\n", "").Split(';');
            bool hasInvalidNumber = false;
            for (int i = 0; i < nums.Length; i++)
            {
                //validate each number here
                if (nums[i].Trim().Length != 0)
                {
                    // The array element is formatted in place, so both the invalid list and the
                    // valid list receive the stripped form.
                    FormatNumber(ref nums[i]);
                    if (!IsValidNumber(new StringBuilder(nums[i].Trim())))
                    {
                        msg.Append(nums[i].Trim() + "\r\n");
                        hasInvalidNumber = true;
                    }
                    else
                    {
                        // Each valid number is appended as "number; ", so the result always ends
                        // with a trailing separator.
                        intNumber.Append(nums[i].Trim() + "; ");
                    }
                }
            }
            // Returns true when at least one entry failed, not when all entries passed.
            return hasInvalidNumber;
        }

        /// <summary>
        /// Checks the number for international format
        /// </summary>
        /// <param name="number"></param>
        /// <returns>bool</returns>
        public static bool IsValidNumber(StringBuilder number)
        {
            if (number.Length == 0)
                return false;

            bool isValid = true;
            for (int i = 0; i < number.Length; i++)
            {
                if (!Char.IsNumber(number[i]))
                {
                    // A '+' is accepted only as the first character, so "+" on its own passes.
                    // Char.IsNumber also accepts any Unicode numeric character, not only 0-9.
                    if (i != 0 || number[i] != '+')
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Valdation only for C2C and C2P 
        /// [semi colon seperated] phone formats 
        /// </summary>
        /// <param name="mainStr"></param>
        /// <param name="msg"></param>
        /// <param name="intNumber"></param>
        /// <returns></returns>
        public static bool ValidateNumber(string mainStr, StringBuilder msg, StringBuilder intNumber)
        {
            string[] nums = mainStr.Replace("\r", "").Replace("\n", "").Split(';');
            bool hasInvalidNumber = false;
            for (int i = 0; i < nums.Length; i++)
            {
                //validate each number here
                if (nums[i].Trim().Length != 0)
                {
                    // Unlike FormatCheck, the number is not formatted first, so "(555)" fails
                    // here. Entries shorter than 4 characters also fail.
                    if (!GlobalClass.IsValidNumber(new StringBuilder(nums[i].Trim())) || nums[i].Trim().Length<4)
                    {
                        msg.Append(nums[i].Trim() + "\r\n");
                        hasInvalidNumber = true;
                    }
                    else
                    {
                        string number = nums[i].Trim();
                        // A number that is otherwise valid is still rejected unless it starts with
                        // an international prefix.
                        if (!GlobalClass.IsInternationalFormat(number))
                        {
                            msg.Append(nums[i].Trim() + "\r\n");
                            hasInvalidNumber = true;
                        }
                        else
                        {
                            intNumber.Append(number + "; ");
                        }
                    }
                }
            }
            return hasInvalidNumber;
        }
        /// <summary>
        /// Checks the number for international format
        /// </summary>
        /// <param name="str"></param>
        /// <returns>bool</returns>
        public static bool IsInternationalFormat(string str)
        {
            // For example "+4420...", "004420..." and "0114420..." all count as international.
            if (str.StartsWith("00") || str.StartsWith("+") || str.StartsWith("011"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Formats the number based on the call type for US/Canada
        /// </summary>
        /// <param name="szNumber">Dialed number</param>
        /// <returns></returns>
        public static string GetDialedNumberForUSCanada(string szNumber)
        {
            // Numbers that already have an international prefix are returned unchanged, except
            // those starting with "0111", which throw.
            if (szNumber.StartsWith("00") || szNumber.StartsWith("+") || szNumber.StartsWith("011"))
            {
                if (szNumber.StartsWith("0111"))
                    throw new Exception("Error in number format");
            }
            else if (szNumber.StartsWith("1"))
                szNumber = "00" + szNumber;
            else
            {
                // All leading zeros are dropped before "001" is added; e.g. "05551234567" becomes
                // "0015551234567".
                szNumber = szNumber.TrimStart('0');
                szNumber = "001" + szNumber;
            }
            return szNumber;
        }

        #endregion
    }
}
