/*
 * Carries one challenge response, keyed by ChallengeId, with a text value and an optional date
 * value.
 */
using System;

namespace VellaZo.PhoneBook.Models.Auth
{
   public class Answer
    {
        public int ChallengeId { get; set; }

        public string StringAnswer { get; set; }

        public DateTime? DateAnswer { get; set; }
    }
}
