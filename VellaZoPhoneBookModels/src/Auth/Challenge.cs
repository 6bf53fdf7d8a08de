/*
 * A question record, plus a parser that turns a type string into ChallengeAnswerType.
 */
using System;

namespace VellaZo.PhoneBook.Models.Auth
{
    public class Challenge
    {
        public int Id;
        public string Question;
        public ChallengeAnswerType Type;

        public static ChallengeAnswerType GetAnswerType(string s)
        {
            // Only "DATE", in any letter case, maps to DATE. Null, empty or any other text gives
            // STRING.
            if ((s ?? "").ToUpper() != "DATE")
            {
                return ChallengeAnswerType.STRING;
            }
            return ChallengeAnswerType.DATE;
        }
    }
}
