/// <summary>
/// Holds one brick's part reference, design, materials and bone transformation strings.
/// </summary>
public class LDDXMLBrick
{
	public string refID;

	public string designID;

	public string materials;

	public string transformation;
}
