/*
 * Wraps a StringBuilder so that text such as scores, times and numbers can be rebuilt in place
 * every frame. Numbers are written digit by digit through a static 16-character buffer shared by
 * every instance, instead of through number-to-string conversion. The Set and Format methods clear
 * the builder and append text and numbers. The comparison and search methods, and ToString, build
 * a string from the current contents on each call. The public m_String field is only a snapshot,
 * refreshed where StoreStringReference runs, so after Clear, Append or Format it can hold older
 * text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

namespace Lutas.Helpers
{
    public class NoAllocString
    {
        private const int MAX_CAPACITY=256;

        // Fields
        private static char[] s_NumberBuffer = new char[16];

        public StringBuilder m_StringBuilder;
        public string m_String;

        // Constructor/Destructor
        public NoAllocString()
        {
            // Capacity and maximum capacity are both 256, so this builder throws rather than grow
            // past 256 characters.
            m_StringBuilder = new StringBuilder(MAX_CAPACITY, MAX_CAPACITY);
            StoreStringReference();
        }

        public NoAllocString(string start_string)
        {
            // This overload sets only the initial capacity to 256, so builders made from a string
            // can grow beyond that size.
            m_StringBuilder = new StringBuilder(start_string, MAX_CAPACITY);
            StoreStringReference();
        }

        public NoAllocString(NoAllocString start_string)
        {
            m_StringBuilder = new StringBuilder(start_string.GetString(), MAX_CAPACITY);
            StoreStringReference();
        }

        /// <summary>
        /// Copies the builder's contents into m_String; code that reads m_String needs this to have
        /// run after the last change.
        /// </summary>
        void StoreStringReference()
        {
            m_String = m_StringBuilder.ToString();
        }

        // Public
        public bool Equals(string other_string)
        {
            String this_string = GetString();
            return this_string.Equals(other_string);
        }

        public bool Equals(NoAllocString other_string)
        {
            String this_string = GetString();
            String that_string = other_string.GetString();

            return this_string.Equals(that_string);
        }

        public bool EqualsCaseInsensitive(string other_string)
        {
            String this_string = GetString();
            return String.Equals(this_string, other_string, StringComparison.OrdinalIgnoreCase);
        }

        public bool EqualsCaseInsensitive(NoAllocString other_string)
        {
            String this_string = GetString();
            String that_string = other_string.GetString();

            return String.Equals(this_string, that_string, StringComparison.OrdinalIgnoreCase);
        }

        public bool Contains(string other_string)
        {
            String this_string = GetString();
            return this_string.Contains(other_string);
        }

        public bool Contains(NoAllocString other_string)
        {
            String this_string = GetString();
            String that_string = other_string.GetString();
            return this_string.Contains(that_string);
        }

        public void Clear()
        {
            // Empties the builder without touching m_String.
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
        }

        public void Set(string text) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text);
            StoreStringReference();
        }
        
        public void Set(NoAllocString text) 
        {
            Set(text.GetString());
        }
        
        public void Set(float number, int numDecimalPlaces)
        {
            Clear();
            AppendNumber(number, numDecimalPlaces);
        }

        public void Replace(string old_substring, string new_substring)
        {
            m_StringBuilder.Replace(old_substring, new_substring);
            StoreStringReference();
        }

        public int Length()
        {
            return m_StringBuilder.Length;
        }

        public char GetChar(int pos)
        {
            // A position at or past the end returns '\0' instead of throwing; each read first
            // builds a full string from the builder.
            if (pos < m_StringBuilder.Length)
            {
                return GetString()[pos];
            }

            return '\0';
        }

        public void Truncate(int new_length)
        {
            if (new_length < m_StringBuilder.Length)
            {
                // A new length equal to or above the current length leaves the text unchanged.
                m_StringBuilder.Remove(new_length, m_StringBuilder.Length - new_length);
                StoreStringReference();
            }
        }

        public void Replace(char old_char, char new_char, int start_index, int count)
        {
            // Unlike the string overload of Replace, this one does not refresh m_String.
            m_StringBuilder.Replace(old_char, new_char, start_index, count);
        }

        public void Format(int number)
        {
            Clear();
            // A minimum of one digit adds no padding, and 0 is written as "0".
            AppendNumber(number, 1);
        }

        public void Format(int number, string text) 
        {
            Clear();
            AppendNumber(number, 1);
            m_StringBuilder.Append(text);
        }
        
        public void Format(string text1, string text2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            m_StringBuilder.Append(text2);
        }
        
        /// <summary>
        /// In these Format overloads, float parameters are written with two decimal places and int
        /// parameters without padding.
        /// </summary>
        public void Format(string text1, float param1, string text2, float param2, string text3) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            AppendNumber(param1, 2);
            m_StringBuilder.Append(text2);       
            AppendNumber(param2, 2);
            m_StringBuilder.Append(text3);            
        }

        public void Format(string text1, int param1, string text2, int param2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            AppendNumber(param1, 1);
            m_StringBuilder.Append(text2);       
            AppendNumber(param2, 1);
        }
        
        public void Format(string text1, float param1, string text2, int param2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            AppendNumber(param1, 2);
            m_StringBuilder.Append(text2);       
            AppendNumber(param2, 1);
        }
        
        public void Format(string text1, float param1, string text2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            AppendNumber(param1, 2);
            m_StringBuilder.Append(text2);
        }

        public void Format(string text1, float param1, string text2, int param2, string text3) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            AppendNumber(param1, 2);
            m_StringBuilder.Append(text2);      
            AppendNumber(param2, 1);
            m_StringBuilder.Append(text3);
        }

        public void Format(int param1, string text1, int param2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            AppendNumber(param1, 1);
            m_StringBuilder.Append(text1);       
            AppendNumber(param2, 1);
        }

        public void Format(float param1, string text1, float param2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            AppendNumber(param1, 2);
            m_StringBuilder.Append(text1);       
            AppendNumber(param2, 2);
        }

        
        public void Format(string text1, int param1) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);       
            AppendNumber(param1, 1);
        }
        
        public void Format(string text1, string text2, int param1) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            m_StringBuilder.Append(text1);
            m_StringBuilder.Append(text2);
            AppendNumber(param1, 1);
        }

        public void Format(int param1, string text1, int param2, string text2) 
        {
            m_StringBuilder.Remove(0,m_StringBuilder.Length);
            AppendNumber(param1, 1);
            m_StringBuilder.Append(text1);       
            AppendNumber(param2, 1);
            m_StringBuilder.Append(text2);
        }
        
        public void FormatTime(float time) 
        {
            Clear();
            // Example: 3725 seconds give hours 1, minutes 62 - 60 = 2 and seconds 3725 - 120 -
            // 3600 = 5, written "1h02m05s"; 125 seconds give "2m05s" and 9 give "9s". The int
            // casts cut off fractions of a second.
            int hours = (int)(time / 3600);
            int minutes =  (int)(time / 60 - hours * 60);
            int seconds = (int)(time - minutes * 60 - hours * 3600);

            if (hours > 0)
            {
                AppendNumber(hours, 1);
                Append("h");
                AppendNumber(minutes, 2);
                Append("m");
                AppendNumber(seconds, 2);
                Append("s");
            }
            else if (minutes > 0)
            {
                AppendNumber(minutes, 1);
                Append("m");
                AppendNumber(seconds, 2);
                Append("s");
            }
            else
            {
                AppendNumber(seconds, 1);
                Append("s");
            }            
        }

        public void FormatScore(int score) 
        {
            Clear();
            // Splits the score into three-digit groups; the modulo drops anything from the
            // billions up. Example: 1234567 gives lowDigits 567, highDigits (234567 - 567) / 1000
            // = 234 and millions 1233766 / 1000000 = 1, written "1,234,567"; 4005 gives "4,005".
            int lowDigits = score % 1000;
            int highDigits = ((score % 1000000) - lowDigits) / 1000;
            int millions = (score % 1000000000 - highDigits - lowDigits) / 1000000;

            if (millions > 0)
            {
                AppendNumber(millions, 1);
                Append(",");
                // Lower groups are padded to three digits so that inner zeros survive, as in
                // "1,000,005".
                AppendNumber(highDigits, 3);
                Append(",");                                                                                                                                                             
                AppendNumber(lowDigits, 3);
            }
            else 
            { 
                if (highDigits > 0)
                {
                    AppendNumber(highDigits, 1);
                    Append(",");                                                                                                                                                             
                    AppendNumber(lowDigits, 3);
                }
                else
                {
                    AppendNumber(lowDigits, 1);
                }
            }          
        }
        
        public void FormatDateTime(DateTime date_time)
        {
            Clear();
            // Set refreshes m_String; the short date format comes from the current culture.
            Set(date_time.ToShortDateString());
        }
        
        public void Append(NoAllocString text)
        {
            m_StringBuilder.Append(text.GetString());
        }
        
        public void Append(string text)
        {
            m_StringBuilder.Append(text);
        }
        
        public void Append(float number)
        {
            AppendNumber(number, 2);        
        }
        
        public void Append(int number)
        {
            AppendNumber(number, 1);
        }
        
        public void AppendNumber(int number, int minDigits)
        {
            // The sign is written first, and the rest of the method treats the value as positive.
            if(number < 0)
            {
                m_StringBuilder.Append('-');
                number = -number;
            }
            
            int numberDigits = 0;
            // Digits go into the shared buffer least significant first. The do-while writes at
            // least one digit, so 0 gives "0", and it keeps adding zeros until minDigits is
            // reached; minDigits must not exceed the buffer's 16 characters.
            do
            {
                int digit = number % 10;
                s_NumberBuffer[numberDigits] = (char) ('0' + digit);
                number /= 10;
                numberDigits ++;
            }
            while(number > 0 || numberDigits < minDigits);
            
            numberDigits--;
            // Reads the buffer backwards to restore normal order. Example: 42 with minDigits 3
            // stores '2', '4', '0' and appends "042".
            for(; numberDigits >= 0; numberDigits--)
            {
                m_StringBuilder.Append(s_NumberBuffer[numberDigits]);
            }
        }

        public void AppendNumber(float number, int decimal_points)
        {
            if (number < 0)
            {
                m_StringBuilder.Append('-');
                number = -number;
            }
            // The whole part goes through the integer routine, so the value must fit in an int.
            AppendNumber((int)number, 1);
            if (decimal_points > 0)
            {
                m_StringBuilder.Append(".");
                float decimal_part = 0.0f;
                if (number >= 0) {
                    decimal_part = number - (float)Math.Floor(number);
                } else {
                    decimal_part = number - (float)Math.Ceiling(number);
                }
                // Multiplies decimal part by 10^points
                decimal_part *= (float)Math.Pow(10, decimal_points);
                // Example: -3.5 with 2 places writes '-', then "3", then "."; 0.5 times 100 gives
                // 50, so the result is "-3.50".
                decimal_part = Math.Abs(decimal_part);
              
                if (decimal_part >= 0) 
                {

                    // The fraction is truncated, not rounded, and padded to decimal_points digits:
                    // 1.0625 with 2 places gives 6.25, cut to 6 and written "06", so the result is
                    // "1.06".
                    AppendNumber((int)decimal_part, decimal_points);
                }
            }
        }

        public string GetString()
        {
            // Builds a new string from the builder on each call instead of returning m_String.
            return ToString();
        }

        public override string ToString()
        {
            return m_StringBuilder.ToString();
        }

        public StringBuilder GetStringBuilder()
        {
            // Returns the live builder, so callers can change the text directly; such changes do
            // not refresh m_String.
            return m_StringBuilder;
        }
    }
}
