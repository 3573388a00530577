/// <summary>
/// Three transport trip stages, Gathering at zero and Over at two.
/// </summary>
public enum TransportTripStage
{
    Gathering,
    Transport,
    Over
}
