/*
 * Checks the genFunctions helpers on fixed inputs: card masking and Luhn checks, RSA string
 * encryption with a container key and MD5 hashing, string-to-number extensions, Spanish amounts in
 * words, and the B3 and CZ token readers.
 */
using System;
using genFunctions;
using Xunit;

namespace Pinpads
{
    public class GenFunctionsTests
    {
        [Fact]
        public void CardNumberCheckAndMasking()
        {
            creditCard cc = new creditCard();
            // Masking keeps the first six and last four digits: 16 digits give six asterisks, 15
            // digits give five, and an 11-digit number gives an empty string.
            Assert.Equal("411111******1111", cc.mask("4111111111111111"));
            Assert.Equal("378282*****0005", cc.mask("378282246310005"));
            Assert.Equal("", cc.mask("41111111111"));
            // Dashes and spaces are ignored by the Luhn check, while changing the last digit of
            // 4111111111111111 to 2 breaks the checksum.
            Assert.True(cc.PassesLuhnTest("4111-1111 1111-1111"));
            Assert.True(cc.isCreditCardNumberValid("378282246310005"));
            Assert.False(cc.PassesLuhnTest("4111111111111112"));
            Assert.False(cc.isCreditCardNumberValid("4111111111111112"));
        }

        [Fact]
        public void EncryptionRoundTripOverSeveralBlocks()
        {
            encryption enc = new encryption();
            string container = "PinpadsTest" + Guid.NewGuid().ToString("N");
            string key = enc.GenKey_SaveInContainer(1024, container);
            try
            {
                // 21 UTF-32 characters fill one 86-byte OAEP block: 50 characters span three.
                string text = "Pago con tarjeta ñ 1234567890 - bloque dos y tres";
                string cipher = enc.EncryptString(text, 1024, enc.GetPublicKeyFromContainer(container));
                // Each 1024-bit RSA block is 128 bytes, 172 characters once Base64-encoded (43
                // groups of four), which is where 3 * 172 comes from.
                Assert.Equal(3 * 172, cipher.Length);
                Assert.Equal(text, enc.DecryptString(cipher, 1024, key));
            }
            finally
            {
                // The key container is removed even when an assertion fails.
                enc.DeleteKeyFromContainer(container);
            }
            // The hash comes back as 32 lowercase hex digits.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", enc.GetMd5Hash("abc"));
        }

        [Fact]
        public void StringExtensionsParseNumbers()
        {
            // Commas are taken as thousands separators, and unparseable or null input gives 0
            // rather than an exception.
            Assert.Equal(1234.50m, "1,234.50".ToValidatedDecimal());
            Assert.Equal(0m, "abc".ToValidatedDecimal());
            Assert.Equal(0m, ((string)null).ToValidatedDecimal());
            Assert.Equal(5, "05".ToValidatedInt32());
            // "5.5" is not an integer, so it reads as 0.
            Assert.Equal(0, "5.5".ToValidatedInt32());
            Assert.True("-12".isInteger());
            Assert.False("12a".isInteger());
            Assert.True(((string)null).IsNullOrEmpty());
        }

        [Theory]
        [InlineData("1,234.50", "MIL DOSCIENTOS TREINTA Y CUATRO PESOS 50/100 M.N.")]
        [InlineData("100.00", "CIEN PESOS 00/100 M.N.")]
        [InlineData("1.05", "UN PESO 05/100 M.N.")]
        [InlineData("21521", "VEINTIUN MIL QUINIENTOS VEINTIUN PESOS 00/100 M.N.")]
        [InlineData("2000000", "DOS MILLONES DE PESOS 00/100 M.N.")]
        [InlineData("", "CERO PESOS 00/100 M.N.")]
        public void AmountInWords(string amount, string words)
        {
            // From the cases: the integer part is spelled out and the cents follow as NN/100 M.N.,
            // one peso is singular, VEINTIUN is used before MIL and PESOS, an exact million adds
            // DE, and an empty amount reads as CERO.
            Assert.Equal(words, amount.cantidadEnLetras());
        }

        [Fact]
        public void TokenReadersSliceB3AndCZ()
        {
            // B3 value: application version at 43, "03" at 49 and "02" at 51, AID at 57 (header included).
            string b3 = " B300091 " + new string('0', 34) + "0002" + "00" + "03" + "02" + "0000" + "A0000000031010" + new string('0', 29);
            // The CZ value is 29 characters: four zeros, the eight-digit FII that tkFII returns,
            // then 17 zeros; the B3 value likewise adds up to the 91 in its header.
            string cz = " CZ00029 " + "0000" + "12345678" + new string('0', 17);
            // Tokens are joined by "!", with a Q8 token ahead of B3 and CZ as in a terminal reply.
            string tokens = "! Q800005 00051" + "!" + b3 + "!" + cz;

            Assert.Equal("A0000000031010", tokens.tkAID());
            Assert.Equal("12345678", tokens.tkFII());
            Assert.True(tokens.tkIsElectronicSignature());
            // Changing the 02 after 03 to 01 makes the same reply read as no electronic signature.
            Assert.False(tokens.Replace("0302", "0301").tkIsElectronicSignature());
            // Without a B3 or CZ token, or on empty input, the readers return an empty string.
            Assert.Equal("", "! Q800005 00051".tkAID());
            Assert.Equal("", "".tkFII());
        }
    }
}
