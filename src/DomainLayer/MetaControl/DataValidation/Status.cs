/*
 * The outcome held by DataValidatorResult. Skip is the default value, zero.
 */
namespace DomainLayer.MetaControl.DataValidation
{
    public enum Status
    {
        Skip,
        Create,
        Delete,
        Same,
        Update
    }
}
