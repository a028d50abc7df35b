// Stand-in for Crosstales RTVoice: the Gender enum of voices (Model.Enum).
namespace Crosstales.RTVoice.Model.Enum
{
    public enum Gender
    {
        MALE,
        FEMALE
    }
}
