/*
 * Declares the COM-visible interface that KNmPiegt implements: Set_Appserver chooses the remote
 * endpoint, ProgramLogin opens the session, and the other members forward variant arguments to the
 * service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPiegtBD
{
    [ComVisible(true)]
    [Guid("3a4f22e9-2989-4dc4-9713-a1fa81e0f080")]
    public interface IKNmPiegt
    {
        /// <summary>
        /// Must be called before any other member, since the implementation creates its service
        /// channel here.
        /// </summary>
        void Set_Appserver(string baseAddress, string serviceName);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        #region Funciones Genericas

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion


    }
}
