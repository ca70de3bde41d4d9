/// <summary>
/// Names the poses a character can take. Values are implicit and rise from zero in declaration
/// order, so inserting or reordering entries changes the number of every later member.
/// </summary>
public enum CharacterPose
{
    TPose,
    Banana,
    Classic,
    Dolphin,
    Donut,
    Hotdog,
    Plane,
    Pussy,
    Rocket,
    Shark,
    Stenger,
    Stroller,
    Tank,
    Trolley,
    Turtle,
    UFO,
    Default,
    FemaleIdle1,
    FemaleIdle2,
    MaleIdle1,
    MaleIdle2,
    Dog,
    LadyBugBullSwan,
    Unicorn,
    RealUnicorn,
    Trex,
    PirateShip,
    VintageCar,
    Mermaid,
    Frog,
    VintageMotorcycle,
}
