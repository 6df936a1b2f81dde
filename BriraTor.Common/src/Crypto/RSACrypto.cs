/*
 * Performs RSA-style modular exponentiation on BigInteger values, with keys read from
 * "{first,second}" strings: N and A come from the public key, B from the second part of the secret
 * key. Encrypt packs text or bytes into one base-256 integer, raises it to A modulo N and returns
 * the decimal string. Decrypt parses that decimal, raises it to B modulo N and unpacks base 256
 * back into characters.
 */
using System;
using System.Numerics;

namespace BriraTor.Crypto
{
    public class RSACrypto
    {
        BigInteger N;
        BigInteger A;
        /// <summary>
        /// Set only by the two-argument constructor, and used by Decrypt.
        /// </summary>
        BigInteger B;

        public string Encrypt(string Message)
        {
            // Empty input maps to "0". With a positive B, Decrypt turns that back into an empty
            // string, because 0 to that power mod N is 0 and Integer2String returns "" for 0.
            if (Message == "")
            {
                return "0";
            }
            BigInteger MessageInputNumber = String2Integer(Message);
            // The packed value must be below N; otherwise the modulo loses information and Decrypt
            // returns different text.
            BigInteger CipheredMessage = BigInteger.ModPow(MessageInputNumber, A, N);

            return CipheredMessage.ToString();
        }

        public string Encrypt(byte[] Message)
        {
            if (Message.Length == 0)
            {
                return "0";
            }
            BigInteger MessageInputNumber = Bytes2Integer(Message);
            BigInteger CipheredMessage = BigInteger.ModPow(MessageInputNumber, A, N);

            return CipheredMessage.ToString();
        }


        public string Decrypt(string CipheredMessage)
        {
            // Throws FormatException if the input is not a decimal integer.
            BigInteger CipheredMessageInput = BigInteger.Parse(CipheredMessage);
            
            string Dec = Integer2String(BigInteger.ModPow(CipheredMessageInput, B, N), "");

            return Dec;
        }

        //Public konstruktor som kan brukes når man skal kryptere en melding.
        public RSACrypto(string publicKey)
        {
            N = BigInteger.Parse(getFirst(publicKey));
            A = BigInteger.Parse(getSecond(publicKey));
        }

        //Public konstruktor som kan brukes når man skal dekryptere en melding.
        public RSACrypto(string publicKey, string secretKey)
        {
            N = BigInteger.Parse(getFirst(publicKey));
            A = BigInteger.Parse(getSecond(publicKey));

            // Only the part after the comma of the secret key is used.
            B = BigInteger.Parse(getSecond(secretKey));
        }

        private string getFirst(string key)
        {
            // Takes the text between the first '{' and the first ','; e.g. "{3233,17}" gives
            // "3233", and getSecond gives "17".
            int start = key.IndexOf('{') +1;
            int end = key.IndexOf(',') - start;

            return key.Substring(start, end);
        }

        private string getSecond(string key)
        {
            int start = key.IndexOf(',')+1;
            int end = key.IndexOf('}')-start;

            return key.Substring(start, end);
        }

        //Brukes i Encrypt; Gjør om strengen til et Integer.
        private BigInteger String2Integer(string Message)
        {
            return String2Integer(Message, 0, 0);
        }

        private BigInteger String2Integer(string Message, int Index, BigInteger Result)
        {
            if (Index < Message.Length)
            {
                // Each character code is added after shifting the total one base-256 place: "AB"
                // gives 65*256 + 66 = 16706.
                Result = (Result * 256) + (int)Message[Index];
                return String2Integer(Message, Index + 1, Result);
            }
            return Result;
        }

        private BigInteger Bytes2Integer(byte[] Message)
        {
            return Bytes2Integer(Message, 0, 0);
        }

        private BigInteger Bytes2Integer(byte[] Message, int Index, BigInteger Result)
        {
            if (Index < Message.Length)
            {
                // Same packing for bytes. Leading zero bytes add nothing, so [0, 65] and [65] give
                // the same integer.
                Result = (Result * 256) + (int) Message[Index];
                return Bytes2Integer(Message, Index + 1, Result);
            }
            return Result;
        }

        //Brukes i Decrypt; Gjør om et Integer til en string.
        private string Integer2String(BigInteger Message, string SoFar="")
        {
            if (Message > 0)
            {
                BigInteger Temp = 0;
                // Peels off the lowest base-256 digit and prepends it as a character: 16706 gives
                // 66 ('B'), then 65 ('A'), producing "AB".
                Message = BigInteger.DivRem(Message, 256, out Temp);
                return Integer2String(Message, (char)(ushort)Temp + SoFar);
            }
            else {
                return SoFar;
            }
        }

    }
}
