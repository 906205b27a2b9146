/*
 * Serializable data contract describing one trade of an account: direction, price, volume, time
 * and security, plus account, exchange, FCM, IB and platform login, version and type strings, so
 * it suits both binary serialization and DataContractSerializer.
 */
namespace OBVENO.DataFeedsCore
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class SimpleMyTrade
    {
        [DataMember]
        public string AccountID { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string ExchangeID { get; set; }

        [DataMember]
        public OrderDirections OrderDirection { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public decimal Volume { get; set; }

        [DataMember]
        public string Security { get; set; }

        [DataMember]
        public string FCMId { get; set; }
        [DataMember]
        public string IbId { get; set; }
        [DataMember]
        public string OBVENOLogin { get; set; }
        [DataMember]
        public string OBVENOVersion { get; set; }
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Gives Id and AccountID, then exchange id, direction, security, price and volume, joined
        /// by dashes.
        /// </summary>
        public override string ToString() => $"{Id}:{AccountID}-{ExchangeID}-{OrderDirection}-{Security}-{Price}-{Volume}";
    }
}
