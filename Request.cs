/// <summary>
/// Checks a list of requirement entries against the current game state and passes only if every
/// entry's condition holds. Each entry type counts something: units, societies, grids or a pagan
/// ability counter, in some cases limited by faith. It then compares the count with a configured
/// comparison and integer.
/// </summary>
public class Request {
    /// <summary>
    /// Returns false at the first failing entry. An empty list, or an entry type not handled below,
    /// passes.
    /// </summary>
    public static bool IsPass(EntriesPackage<RequestType> _requestEntriesPackage, Config_Faith _faith) {
        foreach (var item in _requestEntriesPackage.Entries) {
            switch (item.Type) {
                case RequestType.Unit_Count:
                    // For count entries, parameter 0 is the checker, 1 the comparison and 2 the
                    // target value.
                    if (!UnitControl.I.GetAllUnits(item.parameters[0].unitChecker.unitSelector.Worlds, item.parameters[0].unitChecker.unitSelector.basicType,
                        a => a.unitLinker.CheckUnit(item.parameters[0].unitChecker)).Count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.Faith_Unit_Count:
                    if (!UnitControl.I.GetAllUnits(item.parameters[0].unitChecker.unitSelector.Worlds, item.parameters[0].unitChecker.unitSelector.basicType,
                        a => a.unitLinker.CheckUnit(item.parameters[0].unitChecker) && _faith == a.AttributeHandler.currentFaith).Count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.Society_Count:
                    if (!SocietyControl.GetSocieties(a => a.CheckSociety(item.parameters[0].societyChecker)).Count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.Faith_Society_Count:
                    if (!SocietyControl.GetSocieties(a => a.CheckSociety(item.parameters[0].societyChecker) && _faith == a.currentFaith).Count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.NotFaith_Society_Count:
                    if (!SocietyControl.GetSocieties(a => a.CheckSociety(item.parameters[0].societyChecker) && _faith != a.currentFaith).Count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.PaganAbilityCounter:
                    // Here parameter 0 is the faith and 1 the ability, which moves the comparison
                    // and value to 2 and 3. With no active ability, the counter counts as 0.
                    if (!(PaganInvadeControl.I.GetActivePaganAbility(item.parameters[1].PaganAbility, item.parameters[0].Faith)?.Counter ?? 0).CompareTo(item.parameters[2].CompareType, item.parameters[3].intValue)) {
                        return false;
                    }
                    break;
                case RequestType.Grid_Count:
                    GridChecker gridChecker = item.parameters[0].gridChecker;
                    int count = 0;
                    // Walks every grid on the map on each call, counting those that pass the
                    // checker.
                    foreach (var grid in Map.I.gridList) {
                        if (grid.CheckGrid(gridChecker)) {
                            count++;
                        }
                    }
                    if (!count.CompareTo(item.parameters[1].CompareType, item.parameters[2].intValue)) {
                        return false;
                    }
                    break;
            }
        }
        return true;
    }
}
