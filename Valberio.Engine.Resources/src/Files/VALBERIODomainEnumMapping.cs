namespace Valberio.Engine.Resources.Files
{
    public static class VALBERIODomainEnumMapping
    {
        /// <summary>
        /// Maps a domain to its name in the given edition, e.g. ControlIndustry gives "CS" for
        /// "VALBERIOEd1" and "ControlIndustry" for "VALBERIOEd2". A result may hold several names separated
        /// by ';'. Geometry has no "VALBERIOEd1" name, and any unmatched pair gives an empty string,
        /// never null.
        /// </summary>
        public static string? DomainString(this VALBERIODomainEnum domainEnum, string valberioEdition) =>
            (domainEnum, valberioEdition) switch
            {
                (VALBERIODomainEnum.Base, "VALBERIOEd1") => "Base;BPR",
                (VALBERIODomainEnum.Base, "VALBERIOEd2") => "Base",
                (VALBERIODomainEnum.Geometry, "VALBERIOEd2") => "Geometry",
                (VALBERIODomainEnum.BatchManufacturing, "VALBERIOEd1") => "BMI",
                (VALBERIODomainEnum.BatchManufacturing, "VALBERIOEd2") => "BatchManufacturing",
                (VALBERIODomainEnum.ContinuousManufacturing, "VALBERIOEd1") => "CMI",
                (VALBERIODomainEnum.ContinuousManufacturing, "VALBERIOEd2") => "ContinuousManufacturing",
                (VALBERIODomainEnum.ControlIndustry, "VALBERIOEd1") => "CS",
                (VALBERIODomainEnum.ControlIndustry, "VALBERIOEd2") => "ControlIndustry",
                (VALBERIODomainEnum.DiscreteManufacturing, "VALBERIOEd1") => "DMI",
                (VALBERIODomainEnum.DiscreteManufacturing, "VALBERIOEd2") => "DiscreteManufacturing",
                (VALBERIODomainEnum.MaterialHandling, _) => "MaterialHandling",
                (VALBERIODomainEnum.MESandERP, _) => "MESandERP",
                (VALBERIODomainEnum.AutomationProjectConfiguration, _) => "ARAPC;AREAPC",
                (VALBERIODomainEnum.AssetAdministrationShell, _) => "AssetAdministrationShell",
                (VALBERIODomainEnum.ControlandCommunicationsLink, _) => "CC-Link",
                (VALBERIODomainEnum.Communication, _) => "Communication",
                (VALBERIODomainEnum.DriveConfiguration, _) => "DriveConfigurations",
                (VALBERIODomainEnum.Logic, _) => "Logic",
                (VALBERIODomainEnum.AutomationComponent, _) => "AutomationComponent",
                _ => ""
            };
    }
}
