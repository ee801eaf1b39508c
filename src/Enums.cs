/// <summary>
/// Declares the program's shared enums for theme, speed, light level, LeanProp values, build type
/// and level serialization engine.
/// </summary>
public enum Theme { Light, Dark }
public enum Speed { VerySlow, Slow, Regular, Fast, VeryFast, Extreme }
public enum LightLevel { Dim, Low, Regular }
public enum LeanProp { position, localPosition, x, y, z, localX, localY, localZ, scale, color }
public enum BuildType { Stable, Beta, Dev }
public enum LevelSerializationEngine { Indev, Lightning }
