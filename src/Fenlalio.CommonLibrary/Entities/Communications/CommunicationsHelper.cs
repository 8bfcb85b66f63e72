/*
 * Groups the operation and mode enums of the BASE and INCM channels; ClientDispatcher sends their
 * names as text in each request.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public static class CommunicationsHelper
    {
        public enum BASEOperationEnum
        {
            CreateProcedure
        }

        public enum BASEModeEnum
        {
            SimplifiedProcedureCreation
        }

        public enum INCMOperationEnum
        {
            GetAnuncio,
            NovoActo,
            RectificacaoActo,
            ContinuarActo
        }
    }
}
