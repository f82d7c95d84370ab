// Stands in for NGUI's UILabel, with the localisation key: a label whose key is set shows
// Language.Get(key) when it starts and whenever it gets the ChangedLanguage message.
using UnityEngine;
using Zenmetor.Localization;

public class UILabel : UIWidget
{
    public string text = "";
    public string key = "";

    void Start()
    {
        Localize();
    }

    void ChangedLanguage(LanguageCode code)
    {
        Localize();
    }

    void Localize()
    {
        if (!string.IsNullOrEmpty(key))
        {
            text = Language.Get(key);
        }
    }
}
