/*
 * Reply that lists the lock's configuration groups: Newtonsoft fills one ConfigGroup for each item
 * of "values", each holding a numeric group path under "GID" and a display name, and ToString
 * prints one group per line.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;

[CommandName("GRGetConfigGroupNameResult")]
public class ConfigurationGroupResponse : IResponse
{
    [JsonProperty("values")]
    public List<ConfigGroup> ConfigurationGroups { get; set; }

    public override string ToString()
    {
        string returnValue = "";
        ConfigurationGroups.ForEach(element => returnValue += element.ToString() + "\n");
        return returnValue;
    }

    public class ConfigGroup
    {
        [JsonProperty("GID")]
        public int[]? GroupId { get; set; }
        [JsonProperty("Name")]
        public string? name { get; set; }

        /// <summary>
        /// For GroupId [1, 2] and name Door this yields "Name Door; GID: 1, 2, ", where every id is
        /// followed by a comma and a space, including the last one.
        /// </summary>
        public override string ToString()
        {
            string returnValue = "Name " + name + "; ";
            returnValue += "GID: ";

            for (int i = 0; i < GroupId!.Length; i++)
            {
                returnValue += GroupId[i].ToString() + ", ";
            }
            return returnValue;
        }    
    }
   
}
