/// <summary>
/// The mouse sensitivity the escape menu sets.
/// </summary>
public static class EscapeMenuMouseSense
{
    public static float Sense => SettingsManager.Get<float>("mouse_sense", 0.1f);
}
