public class TalentControl
{
    public static TalentControl I { get; set; }
    public TalentLinker talentLinker = new TalentLinker();

    /// <summary>
    /// Creating a new instance replaces the static I.
    /// </summary>
    public TalentControl()
    {
        I = this;
    }

    public void Effect(Config_SamsaraNode _config)
    {
        talentLinker.godPoint += _config.addGodPoint;
        talentLinker.supplyPoint += _config.addSupplyPoint;
        foreach (var supply in _config.unlockSupplies)
        {
            // TryAdd keeps the first entry, so unlocking an existing supply or god again does
            // nothing.
            Samsara.I.supplies.TryAdd(supply, true);
        }

        foreach (var god in _config.unlockGods)
        {
            Samsara.I.gods.TryAdd(god, true);
        } 
    }
}
