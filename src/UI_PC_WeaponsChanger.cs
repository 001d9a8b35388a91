/// <summary>
/// The PC form of the weapons changer.
/// </summary>
public class UI_PC_WeaponsChanger : WeaponsChanger {
}
