namespace teldavik.dns.Profile
{
    /// <summary>
    /// Resource texts that the UI hands to the ProfileManager.
    /// </summary>
    public class i18nStrings
    {
        public string default_new_child;
        public string sec_question_own;
        public string sec_question_1;
        public string sec_question_2;
        public string sec_question_3;
        public string sec_question_4;
        public string sec_question_5;
        public string year0;
        public string year6;
        public string year12;
        public string year16;
    }
}
