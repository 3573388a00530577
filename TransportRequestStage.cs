/// <summary>
/// Transport request stages numbered from zero, with SearchShip first and Cancel last.
/// </summary>
public enum TransportRequestStage
{
    SearchShip,
    TripRunning,
    Succuss,
    TimeOut,
    DoorChange,
    Cancel
}
