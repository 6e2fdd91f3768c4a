/*
 * Models personal locker cards read from a lock and collects them in a deck. Each of the two card
 * constructors copies its fields from a different response entry type; the deck only appends cards
 * to a list.
 */
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.PersonalLockerCardResponse;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration.PersonalLockerCardResponse;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
   
    [Serializable]
    public class PersonalLockerCard
    {
        public string cardId { get; set; }
        public string name { get; set; }
        public int IdType { get; set; }

        
            /// <summary>
            /// Copies the entry's cardId and its id into IdType; name is not set here.
            /// </summary>
            public PersonalLockerCard(CardEntry cardEntry = null)
        {
           

            cardId = cardEntry.cardId;
            IdType = cardEntry.id;

        }

        /// <summary>
        /// Only the card id is taken, from CarrierIdentifier; IdType stays 0 and name stays null.
        /// </summary>
        public PersonalLockerCard(PersonalCardEntry cardEntry = null)
        {
            cardId = cardEntry.CarrierIdentifier; 
        }
    }

   public class PersonalLockerCardsDeck
    {
        public List<PersonalLockerCard> cards { get; set; }

        public PersonalLockerCardsDeck()
        {
            cards = new List<PersonalLockerCard>();
        }

        /// <summary>
        /// Appends without checking for duplicates, so the list keeps call order.
        /// </summary>
        public void ListCards(PersonalLockerCard card)
        {
            cards.Add(card);
        }
    }
}
