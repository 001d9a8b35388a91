using System;

/// <summary>
/// The hero's experience, kept in the character row; the "experience" table lists the points each
/// level needs.
/// </summary>
public class ExperienceManager {

    #region Singleton
    private static ExperienceManager mgr = new ExperienceManager();
    public static ExperienceManager getI
    {
        get
        {
            return mgr;
        }
    }

    public ExperienceManager()
    {
        mgr = this;
    }
    #endregion

    /// <summary>
    /// Adds the points, shows them over the hero and posts "newExperienceLevel" when they reach the
    /// next level.
    /// </summary>
    public void addExperience(int experience_in)
    {
        DbObject dbCharacter = DbManager.instance.fetch("character")[0] as DbObject;
        int oldExperience = Convert.ToInt32(dbCharacter.getDataValue("experience"));
        int newExperience = oldExperience + experience_in;
        dbCharacter.setDataValue("experience", newExperience);
        DbManager.instance.save(dbCharacter);

        Character.getInstance().addExperienceText(experience_in);

        foreach (DbObject dbLevel in DbManager.instance.fetch("experience"))
        {
            int needExperience = Convert.ToInt32(dbLevel.getDataValue("need"));
            if (oldExperience < needExperience && newExperience >= needExperience)
            {
                NotificationCenter.getI.postNotification("newExperienceLevel", this);
                break;
            }
        }
    }
}
