/// <summary>
/// The token count, drawn as TDGemLabel draws gems.
/// </summary>
public class TDCrystalLabel : TDGemLabel {

	public TDCrystalLabel(int score) : base(score, "crystal") {
	}
}
