// Stands in for the OpenFeint plug-in (OpenFeintController): every call is recorded in Calls.
using System.Collections.Generic;

public static class OpenFeintController
{
    public static readonly List<string> Calls = new List<string>();

    public static void Init()
    {
        Calls.Add("Init()");
    }

    public static void UnlockAchievement(int achievementId)
    {
        Calls.Add("UnlockAchievement(" + achievementId + ")");
    }

    public static void ReportScore(int score)
    {
        Calls.Add("ReportScore(" + score + ")");
    }

    public static void ViewDashboard()
    {
        Calls.Add("ViewDashboard()");
    }
}
