/// <summary>
/// The room's drawn floor: tiles and walls at the bottom, fxTopCont (poofs, bullets, explosions)
/// kept on top by TDMap.
/// </summary>
public class TDFloorLayer : FContainer {
    public FContainer fxTopCont = new FContainer();
}
