/*
 * Holds a fixed set of help questions and answers. The constructor fills HelpCategories with three
 * categories, each made of a title, a hex color string and a list of question-and-answer items.
 * The content is built once per instance, and nothing here reloads or changes it afterwards.
 */
using System.Collections.Generic;

namespace Sysanix.Help
{
    public class HelpCategoriesViewModel
    {
        /// <summary>
        /// The private setter stops callers from replacing the list, but they can still add or
        /// remove categories through the returned reference.
        /// </summary>
        public List<HelpCategory> HelpCategories { get;  private set; } = new List<HelpCategory>();

        /// <summary>
        /// Filling happens in the constructor, so HelpCategories is populated as soon as the
        /// instance exists.
        /// </summary>
        public HelpCategoriesViewModel()
        {
            CreateHelpCategories(); 
        }

      
        /// <summary>
        /// Appends the categories in a fixed order: general questions, charging, billing. Each call
        /// creates new objects, so a second call would duplicate every category.
        /// </summary>
        private void CreateHelpCategories()
        {
            // The color argument alternates between "#ffffff" and "#F1F2F5" across the three
            // categories, with the first and third sharing "#ffffff".
            HelpCategories.Add(
                new HelpCategory("General Questions", "#ffffff", new List<HelpItem>
                {
                    new HelpItem { Question = "What is a level 2 charger?", Answer = "Level 2 charging refers to the voltage that the electric vehicle charger uses (240 volts. Level 2 chargers typically range from 16 to 50 amps. Level 2 chargers provide faster charges for vehicles compared to a level 1 charger (120-volt) and is installed by an electrician." },
                    new HelpItem { Question = "How many levels of chargers are there?", Answer = "There are three levels typically for electric vehicle charging stations: Level 1 is a 120-volt charger that is used for overnight charging that takes 10+ hours to fully charge a vehicle. Level 2 chargers are 240-volt units that can fully charge a vehicle in under 3 hours. Lastly, level 3 or fast chargers are 480-volt chargers that fully charge vehicles in around 30 minutes but of course use the most power out of all three."},
                    new HelpItem { Question = "What is Sysanix?", Answer = "Sysanix is an electric vehicle charging platform that offers reliable, flexible, and efficient services for all EV customers. Sysanix connects EV drivers through a network of independently owned charging stations offering access and ease of use for customers."},
                    new HelpItem { Question = "What is a port?", Answer = "Each car connects to a charging station using a port on the charging station." },
                    new HelpItem { Question = "What are the different types of ports?", Answer = "There are three levels typically for electric vehicle charging stations: Level 1 is a 120-volt charger that is used for overnight charging that takes 10+ hours to fully charge a vehicle depending on the make and model. Level 2 chargers are 240-volt units that can fully charge a vehicle and add 40 miles in 3-5 hours. Lastly, level 3 or fast chargers are 480-volt chargers that fully charge vehicles in 15 - 30 minutes but of course use the most power out of all three." },
                    new HelpItem { Question = "Do you need to reserve chargers for use?", Answer = "Specific rules are up to the organization owner based on the property and customer needs. Some owners will require drivers to rent a specific parking spot while others allow drivers to use whichever charging station is available." },
                    new HelpItem { Question = "Which electric vehicles can use Sysanix chargers?", Answer = "Sysanix supports J1772 connector standards which is used by all major EV manufacturers for level 2 charging in North America. Therefore, any Electric vehicle on the market can use the Nectar charger." },
                    new HelpItem { Question = "What are the phone requirements for the Sysanix App?", Answer = "The Sysanix app is available for iPhone (iOS 13 or later) and Android (5 and up) smartphones." },

                })
            );

            // The second category holds three items and uses the other color string.
            HelpCategories.Add(
                new HelpCategory("How To Charge", "#F1F2F5", new List<HelpItem>
                {
                    new HelpItem { Question = "How do I access a Sysanix charger?", Answer = "By simply downloading the Sysanix phone application on Apple App Store or Google Play, you will be able to easily access the Sysanix charge network. Download the app, add your payment information, scan the code, and then charge your vehicle." },
                    new HelpItem { Question = "I am ready to charge at a station; how do I start a session?", Answer = "First, the station checks that you are authorized to use the station via credit card or the Sysanix App. Once authorized, the charging holster unlocks so you can plug the connector into your car. The charging session will automatically start upon clicking the holster into the vehicle." },
                    new HelpItem { Question = "How much does it cost to use a Sysanix charger?", Answer = "Sysanix chargers are independently owned and operated by different organizations. Each organization sets its own price per charging station. The price of each station will appear clearly in the app with all indicated rates and fees applied. You can also see the rates and fees that were previously charged by checking your charge history on the mobile application." }

                })
            );

            // The last category holds two items. The trailing comma and blank lines after the
            // second item are allowed by collection initializer syntax.
            HelpCategories.Add(
                new HelpCategory("Billing Questions", "#ffffff", new List<HelpItem>
                {
                    new HelpItem { Question = "Who sets pricing for each property/station?", Answer = "The organization owner will control pricing for each property." },
                    new HelpItem { Question = "How do users pay for charging?", Answer = "Users simply add their credit card to the Sysanix app to pay upon charging." },


                })
            );

        }
    }
}
