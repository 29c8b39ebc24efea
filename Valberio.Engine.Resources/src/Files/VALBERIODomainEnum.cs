/*
 * Numbers each domain explicitly from 0 to 14, so its integer value stays fixed even if members
 * are reordered or new ones are added.
 */
namespace Valberio.Engine.Resources.Files;

public enum VALBERIODomainEnum
{
    Base = 0,
    Geometry = 1,
    Logic = 2,
    BatchManufacturing = 3,
    AutomationComponent = 4,
    ContinuousManufacturing = 5,
    ControlIndustry = 6,
    DiscreteManufacturing = 7,
    MaterialHandling = 8,
    MESandERP = 9,
    AutomationProjectConfiguration = 10,
    AssetAdministrationShell = 11, 
    ControlandCommunicationsLink = 12,
    Communication =13,
    DriveConfiguration = 14
}
