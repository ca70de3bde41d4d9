/// <summary>
/// Lists three body types stored as unsigned integers, numbered 0, 1 and 2 in the order shown.
/// </summary>
public enum BodyType : uint
{ 
	Male, 
	Female, 
	Mermaid 
}
