/*
 * Story kinds, video or text. Video is the default value, zero.
 */
namespace VellaZo.PhoneBook.Data.Models.News
{
    public enum StoryType
    {
        Video,
        Text
    }
}
