using System;
using System.Collections.Generic;

namespace genFunctions
{
    /// <summary>
    /// One running total and count per group name.
    /// </summary>
    internal class grupoTrans
    {
        /// <summary>
        /// Grupo del agrupador
        /// </summary>
        public string grupo { get; set; }
        /// <summary>
        /// Acumulado del agupador
        /// </summary>
        public decimal acumulado { get; set; }

        public int contador { get; set; }

    }
    /// <summary>
    /// Clase para implementar agrupadores en memoria.
    /// </summary>
    public class grouper
    {
        /// <summary>
        /// Searches are linear; each group name occurs at most once because group only adds
        /// unmatched names.
        /// </summary>
        private List<grupoTrans> agrupador = new List<grupoTrans>();

        /// <summary>
        /// Agrupa el monto de una transacción con el grupo de la transacción.
        /// </summary>
        public void group(string group, decimal amount)
        {
            // Set when an existing group was found; a negative amount still just adds.
            bool reversal = false;

            foreach (grupoTrans myGroup in agrupador)
            {
                if (myGroup.grupo == group)
                {
                    myGroup.acumulado = myGroup.acumulado + amount;
                    //aumentar el contador del agrupador
                    myGroup.contador++;
                    reversal = true;
                }
            }

            if (!reversal)
            {
                grupoTrans grupoActual = new grupoTrans();
                //crear nuevo agrupador
                grupoActual.grupo = group;
                grupoActual.acumulado = amount;
                grupoActual.contador = 1;
                agrupador.Add(grupoActual);
            }

        }
        /// <summary>
        /// Devuelve el acumulado de un grupo en concreto.
        /// </summary>
        public decimal getGroupAmount(string group)
        {
            // Unknown groups return zero rather than failing.
            decimal returnValue = 0;
            foreach (grupoTrans myGroup in agrupador)
            {
                if (myGroup.grupo == group)
                {
                    returnValue = myGroup.acumulado;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Devuelve el listado de todos los grupos procesados.
        /// Su estructura es grupo|acumulado|contador
        /// </summary>
        public List<string> getGroups()
        {
            List<string> lResult = new List<string>();

            foreach (grupoTrans myGroup in agrupador)
            {
                // The amount uses the current culture, so the decimal separator can vary by
                // machine.
                lResult.Add(myGroup.grupo + "|" + Convert.ToString(myGroup.acumulado) + "|" + Convert.ToString(myGroup.contador));
            }
            return lResult;
        }

        public int Count()
        {
            return agrupador.Count;
        }
        public void clear()
        {
            agrupador.Clear();
        }
    }
}
