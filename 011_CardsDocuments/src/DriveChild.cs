namespace Cards.Documents;

/// <summary>
/// Neutral view of one Drive child for the public picker (subfolder Open and Browse…). It carries
/// the folder's id and its name, never the GWC's job path or destination, so it cannot hand a
/// Job-row workflow anywhere. ListDriveChildren has no such guard-rail: it lists a folder's
/// children and says nothing else about it.
/// </summary>
/// <param name="Id">The child's Drive id.</param>
/// <param name="Name">The child's name.</param>
/// <param name="IsFolder">True if the child is a folder the caller may traverse.</param>
public sealed record DriveChild(string Id, string Name, bool IsFolder);
