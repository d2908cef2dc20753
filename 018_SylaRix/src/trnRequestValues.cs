/*
 * Carries one request as public string properties: settings, values to update and transaction
 * fields. The constructor runs clear, which sets every non-indexed string property to an empty
 * string and then trn_qty_pay to "1", so no property starts null. The string indexer and
 * hasProperty find properties by exact, case-sensitive name through reflection, so callers can
 * assign fields from names such as "trn_amount". The COM attributes expose the class with a dual
 * interface under the ProgId SylaRix.trnRequestValues.
 */
using System;
using System.Runtime.InteropServices;

namespace SylaRix
{
    /// <summary>
    /// Valores de la petición que recibe Caltazo: configuración (setting*), valores de configuración
    /// por actualizar (host, port, ...) y datos de la transacción (trn_*).
    /// Los nombres van en minúsculas porque el socket (CaltaZo.Data.Layer) los asigna por nombre.
    /// Los clientes COM también crean este objeto.
    /// </summary>
    [ComVisible(true)]
    [Guid("3C2B5E4A-7D1F-4B8E-9A62-5F0C8D1E2A71")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("SylaRix.trnRequestValues")]
    public class trnRequestValues
    {
        /// <summary>
        /// Operativas que atiende el socket; dcs_form se busca por nombre.
        /// Los códigos T060S000, T120S000, PRINT, INIKEY, SHOWCONF y UPDATECONF son los nombres con
        /// que el proveedor Evo pide las mismas operativas.
        /// </summary>
        public enum availableOperatives
        {
            /// <summary>
            /// Values count up from Venta = 1, so NoShow is 2, Cancelacion 6, Reimpresion 15,
            /// Inicializacion 17 and ActualizaAppYDll 20. No member is 0, so
            /// default(availableOperatives) has no name.
            /// </summary>
            Venta = 1,
            NoShow,
            DAdelantado,
            Devolucion,
            CheckIn,
            Cancelacion,
            CheckOut,
            SalidaExpress,
            Ajuste,
            CancelacionCheckIn,
            AjusteCheckOut,
            Reautorizacion,
            CambioDeCuarto,
            Reverso,
            Reimpresion,
            Reimp060,
            Inicializacion,
            Mostrar_Configuracion,
            Actualizar_Configuracion,
            ActualizaAppYDll,
            /// <summary>
            /// Each alias reuses the value of the operative it names, so parsing "T120S000" or
            /// "Cancelacion" gives the same value 6. .NET does not fix which of the shared names
            /// ToString returns for that value.
            /// </summary>
            T060S000 = Venta,
            T120S000 = Cancelacion,
            PRINT = Reimpresion,
            INIKEY = Inicializacion,
            SHOWCONF = Mostrar_Configuracion,
            UPDATECONF = Actualizar_Configuracion
        };

        /// <summary>
        /// Campos del socket que valida cada operativa.
        /// </summary>
        [Flags]
        public enum availableSocketCampos
        {
            /// <summary>
            /// Each field has its own bit, so an operative's fields combine with |: Monto |
            /// TipoMoneda | CashBack is 1 + 2 + 4 = 7, and NuevoCuarto, the highest bit, is 8192.
            /// </summary>
            Monto = 1 << 0,
            TipoMoneda = 1 << 1,
            CashBack = 1 << 2,
            Propina = 1 << 3,
            Cuotas = 1 << 4,
            AbilitaMOTO = 1 << 5,
            Referencia = 1 << 6,
            Usuario = 1 << 7,
            Password = 1 << 8,
            NumSeguimiento = 1 << 9,
            CodigoAutorizacion = 1 << 10,
            Cuarto = 1 << 11,
            CargoExtra = 1 << 12,
            NuevoCuarto = 1 << 13
        };

        public trnRequestValues()
        {
            clear();
        }

        /// <summary>
        /// Acceso a las propiedades por nombre.
        /// </summary>
        public object this[string propertyName]
        {
            // GetProperty matches the exact, case-sensitive name. For an unknown name it returns
            // null and the access throws NullReferenceException. Setting a value that is not a
            // string throws ArgumentException, because every named property here is a string. Call
            // hasProperty first when the name comes from input.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        public bool hasProperty(string propertyName)
        {
            // Uses the same lookup as the indexer, so "trn_amount" is found and "TRN_AMOUNT" is
            // not.
            return this.GetType().GetProperty(propertyName) != null;
        }

        #region Configuración
        public string settinghost { get; set; }
        public string settingport { get; set; }
        public string settingtimeout { get; set; }
        public string settingllave { get; set; }
        public string settingmer_id { get; set; }
        public string settingter_id { get; set; }
        public string settingmerusd_id { get; set; }
        public string settingterusd_id { get; set; }
        public string settingpuertocom { get; set; }
        public string settingwsfiltrosbm { get; set; }
        public string settinghost_update { get; set; }
        public string settingport_update { get; set; }
        public string settingcashback { get; set; }
        public string settingcontactless { get; set; }
        /// <summary>
        /// Program.Main reads these two after opgetconfiguracion fills them, to choose the
        /// listening address and port.
        /// </summary>
        public string settingsocketip { get; set; }
        public string settingsocketport { get; set; }
        public string settinghttp_address { get; set; }
        public string settinghttp_port { get; set; }
        public string settingippinpad { get; set; }
        public string settingpinpad { get; set; }
        public string settingprintcopy { get; set; }
        #endregion

        #region Configuración por actualizar
        public string host { get; set; }
        public string port { get; set; }
        public string timeout { get; set; }
        public string llave { get; set; }
        public string mer_id { get; set; }
        public string ter_id { get; set; }
        public string merusd_id { get; set; }
        public string terusd_id { get; set; }
        public string puertocom { get; set; }
        public string cashback { get; set; }
        public string socketip { get; set; }
        public string socketport { get; set; }
        public string http_address { get; set; }
        public string http_port { get; set; }
        public string host_update { get; set; }
        public string port_update { get; set; }
        #endregion

        #region Transacción
        public string dcs_form { get; set; }
        public string trn_usr_id { get; set; }
        public string trn_pss { get; set; }
        public string trn_amount { get; set; }
        public string trn_tip_amount { get; set; }
        public string trn_cashback_amount { get; set; }
        public string trn_delivery_amount { get; set; }
        public string trn_cur_id1 { get; set; }
        public string trn_qty_pay { get; set; }
        public string trn_card_number { get; set; }
        public string trn_exp_date { get; set; }
        public string trn_cvc { get; set; }
        public string flag_cvc { get; set; }
        public string trn_moto { get; set; }
        public string trn_orig_id { get; set; }
        public string trn_auth_code { get; set; }
        public string trn_key { get; set; }
        public string trn_new_room { get; set; }
        public string trn_mer_id { get; set; }
        public string trn_referencia_1 { get; set; }
        public string referenciasTotales { get; set; }
        public string trn_referencia_trace { get; set; }
        public string trn_trn_type_id { get; set; }
        public string trn_subtype_id { get; set; }
        #endregion

        /// <summary>
        /// Deja todos los valores vacíos (nunca null). Sin número de pagos se toma un pago normal ("1").
        /// </summary>
        public void clear()
        {
            // The filter keeps the string properties that have no index parameters, so the
            // object-typed indexer is skipped. Every setting, update value and trn_ field is set
            // to empty.
            foreach (System.Reflection.PropertyInfo property in this.GetType().GetProperties())
            {
                if (property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(this, string.Empty, null);
                }
            }
            // Set after the loop, which would otherwise leave it empty like the rest.
            trn_qty_pay = "1";
        }
    }
}
