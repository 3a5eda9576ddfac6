using teldavik.dns.Profile;

namespace BrisaNex.DataModel
{
    /// <summary>
    /// One entry of the settings dialog's age list: the German display text and the age it stands for.
    /// </summary>
    public class TAge
    {
        public TAge(Profile.AgeDefinition age)
        {
            Age = age;
            Name = "ab " + (int)age + " Jahre";
        }

        public string Name { get; }

        public Profile.AgeDefinition Age { get; }
    }
}
