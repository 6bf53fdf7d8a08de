/*
 * The two answer kinds for a challenge, chosen by Challenge.GetAnswerType.
 */
namespace VellaZo.PhoneBook.Models.Auth
{
    public enum ChallengeAnswerType
    {
        STRING, DATE
    }
}
