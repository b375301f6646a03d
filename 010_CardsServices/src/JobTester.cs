/*
 * Checks whether a string has the shape of a job number by testing each character against the rule
 * for its position.
 */
using System;

namespace Cards.Services
{
    public static class JobTester
    {
        // JobNumber
        // 21-300x04

        private static Func<char, bool> IsNumber = new Func<char, bool>(c => Char.IsDigit(c));
        private static Func<char, bool> IsDash = new Func<char, bool>(c => c == '-');
        private static Func<char, bool> IsX = new Func<char, bool>(c => c == 'x' || c == 'X');
        private static Func<char, bool>[] tests = new Func<char, bool>[]
		{
            IsNumber,
            IsNumber,
            IsDash,
            IsNumber,
            IsNumber,
            IsNumber,
            IsX,
            IsNumber,
            IsNumber
        };

        /// <summary>
        /// Accepts lengths 6 to 9 and checks only the positions present, so 21-300 and 21-300x0
        /// pass, while 21-30 and 21-300404 fail; null returns false.
        /// </summary>
        public static bool IsJob(string s)
		{
            if(s == null || s.Length < 6 || s.Length > tests.Length)
                return false;

            for(int i=0; i<s.Length; i++)
			{
                if (!tests[i](s[i])) return false;
			}
            return true;
		}
    }
}
