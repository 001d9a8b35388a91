/*
 * Shows a localized speech line by posting a notification that carries this object; listeners read
 * currentText, showTime and isSoundOn from it. stop posts the matching hide notification.
 */
using UnityEngine;
using System;

public class Talker : MonoBehaviour
{
    [HideInInspector]
    public string currentText;
    [HideInInspector]
    public float showTime;
    [HideInInspector]
    public bool isSoundOn = true;

    /// <summary>
    /// "DIE!!!" and "hurt" are swapped for a random hit or hurt key, shown without sound; an empty
    /// result ends the call with nothing posted. Any other text is the key itself, with "Talk: "
    /// added in front when toAddStandertPrefix is true.
    /// </summary>
    public void talk(string talkText_in, float time_in = 2f, bool toAddStandertPrefix = true)
    {
        currentText = talkText_in;
        if (currentText == "DIE!!!")
        {
            currentText = randomHitWords();
        }
        if (currentText == "hurt")
        {
            currentText = randomHurtWords();
        }

        if (currentText == string.Empty)
        {
            return;
        }


        if (toAddStandertPrefix)
            currentText = LanguageManager.Instance.GetTextValue("Talk: " + currentText); // add prefix Talk to key from language file
        isSoundOn = (talkText_in != "DIE!!!" && talkText_in != "hurt");
        showTime = time_in;
        NotificationCenter.getI.postNotification("uiTalkingTextShow", this);
    }

    private string randomHitWords()
    {
        System.Random rnd = new System.Random();

        // Values 61 to 99 give silence, so about 39 of 100 calls return string.Empty; the rest
        // pick one of three keys.
        if (rnd.Next(100) > 60)
            return string.Empty;

        int randIndex = rnd.Next(3);

        string[] hitWords = { "hit_text_1", "hit_text_2", "hit_text_3" };
        return hitWords[randIndex];
    }

    private string randomHurtWords()
    {
        System.Random rnd = new System.Random();

        if (rnd.Next(100) > 60)
            return string.Empty;

        int randIndex = rnd.Next(3);

        string[] hurtWords = { "hurt_text_1", "hurt_text_2", "hurt_text_3" };
        return hurtWords[randIndex];
    }

    public void stop()
    {
        NotificationCenter.getI.postNotification("uiTalkingTextHide", this);
    }
}
