using System;
using System.Linq;

namespace genFunctions
{
    public class creditCard
    {
        public string mask(string creditCardNumber)
        {
            string returnValue = string.Empty;
            // Only 15 or 16 characters are masked, keeping the first six and last four; other
            // lengths give an empty string.
            if (creditCardNumber.Length >= 15 & creditCardNumber.Length <= 16)
            {
                if (creditCardNumber.Length == 15)
                {
                    returnValue = creditCardNumber.Substring(0, 6) + "*****" + creditCardNumber.Substring(creditCardNumber.Length - 4);
                }
                else
                {
                    returnValue = creditCardNumber.Substring(0, 6) + "******" + creditCardNumber.Substring(creditCardNumber.Length - 4);
                }
            }


            return returnValue;
        }
        /// <summary>
        /// Non-digits, apart from removed dashes and spaces, index the lookup out of range and
        /// throw.
        /// </summary>
        public bool isCreditCardNumberValid(string creditCardNumber)
        {
            //Reverse doubling lookup
            int[] ReversedDoublingLookup = new int[] { 0, 1, 2, 3, 4, -4, -3, -2, -1, 0 };
            int sumOfDigits = 0;
            //Replace occurences of common separators, i.e. dash (-) and space
            creditCardNumber = creditCardNumber.Replace("-", "").Replace(" ", "");
            //Convert creditCardNumber to a character array
            char[] creditCardNumbers = creditCardNumber.ToCharArray();
            //We will loop thru each number in the credit card number, beginning at the right
            for (int idx = creditCardNumbers.Length - 1; idx > -1; idx--)
            {
                //Grab numeric value of the digit
                int digitValue = creditCardNumbers[idx] - '0';
                //Add the value to the sumOfDigits
                sumOfDigits += digitValue;
                //If the index difference between the length and current index then we doubled it
                if ((idx - creditCardNumbers.Length) % 2 == 0)
                {
                    //Break it, but get value from the reversed lookup
                    sumOfDigits += ReversedDoublingLookup[digitValue];
                }
            }
            //Now determine if the sum is evenly divisible by 10
            return (sumOfDigits % 10 == 0);
        }
        /// <summary>
        /// int.Parse throws on any character other than a digit, once dashes and spaces are
        /// removed.
        /// </summary>
        public bool PassesLuhnTest(string cardNumber)
        {
            //replace occurences of "-" or " " in the string 
            cardNumber = cardNumber.Replace("-", "").Replace(" ", "");
            
            var digits = new int[cardNumber.Length];

            for (int i = 0; i < cardNumber.Length; i++)
            {
                digits[i] = int.Parse(cardNumber.Substring(i, 1));
            }

            var sum = 0;
            var doubleDigit = false;

            for (var i = digits.Length - 1; i >= 0; i--)
            {
                var digit = digits[i];

                if (doubleDigit)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        // Subtracting 9 equals summing the digits of the doubled value, e.g. 16
                        // gives 7.
                        digit -= 9;
                    }
                }

                sum += digit;

                doubleDigit = !doubleDigit;
            }

            return sum % 10 == 0;
            
        }
    }
}
