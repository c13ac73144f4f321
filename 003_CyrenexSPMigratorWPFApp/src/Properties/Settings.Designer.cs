#pragma warning disable 1591

namespace Cyrenex.SPMigrator.WPF.App.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MigrationColumnHeaders {
            get {
                return ((string)(this["MigrationColumnHeaders"]));
            }
            set {
                this["MigrationColumnHeaders"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrePostColumnHeaders {
            get {
                return ((string)(this["PrePostColumnHeaders"]));
            }
            set {
                this["PrePostColumnHeaders"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[{\"Key\":\"93\",\"Value\":\"Afghanistan\"},{\"Key\":\"355\",\"Value\":\"Albania\"},{\"Key\":\"213\",\"Value" +
            "\":\"Algeria\"},{\"Key\":\"1684\",\"Value\":\"American Samoa\"},{\"Key\":\"376\",\"Value\"" +
            ":\"Andorra\"},{\"Key\":\"244\",\"Value\":\"Angola\"},{\"Key\":\"1264\",\"Value\":\"Anguilla\"" +
            "},{\"Key\":\"672\",\"Value\":\"Antarctica\"},{\"Key\":\"1268\",\"Value\":\"Antigua and Barbud" +
            "a\"},{\"Key\":\"54\",\"Value\":\"Argentina\"},{\"Key\":\"374\",\"Value\":\"Armenia\"},{\"Key\":\"" +
            "297\",\"Value\":\"Aruba\"},{\"Key\":\"61\",\"Value\":\"Australia\"},{\"Key\":\"43\",\"Value\":\"Aust" +
            "ria\"},{\"Key\":\"994\",\"Value\":\"Azerbaijan\"},{\"Key\":\"1242\",\"Value\":\"Bahamas\"},{\"Key\":" +
            "\"973\",\"Value\":\"Bahrain\"},{\"Key\":\"880\",\"Value\":\"Bangladesh\"},{\"Key\":\"1246\",\"Valu" +
            "e\":\"Barbados\"},{\"Key\":\"375\",\"Value\":\"Belarus\"},{\"Key\":\"32\",\"Value\":\"Belgium\"},{\"" +
            "Key\":\"501\",\"Value\":\"Belize\"},{\"Key\":\"229\",\"Value\":\"Benin\"},{\"Key\":\"1441\",\"Valu" +
            "e\":\"Bermuda\"},{\"Key\":\"975\",\"Value\":\"Bhutan\"},{\"Key\":\"591\",\"Value\":\"Bolivia\"},{" +
            "\"Key\":\"387\",\"Value\":\"Bosnia and Herzegovina\"},{\"Key\":\"267\",\"Value\":\"Botswana\"},{" +
            "\"Key\":\"55\",\"Value\":\"Brazil\"},{\"Key\":\"246\",\"Value\":\"British Indian Ocean Territor" +
            "y\"},{\"Key\":\"1284\",\"Value\":\"British Virgin Islands\"},{\"Key\":\"673\",\"Value\":\"Brunei" +
            "\"},{\"Key\":\"359\",\"Value\":\"Bulgaria\"},{\"Key\":\"226\",\"Value\":\"Burkina Faso\"},{\"Key\":" +
            "\"257\",\"Value\":\"Burundi\"},{\"Key\":\"855\",\"Value\":\"Cambodia\"},{\"Key\":\"237\",\"Value\"" +
            ":\"Cameroon\"},{\"Key\":\"1\",\"Value\":\"Canada\"},{\"Key\":\"238\",\"Value\":\"Cape Verde\"},{\"" +
            "Key\":\"1345\",\"Value\":\"Cayman Islands\"},{\"Key\":\"236\",\"Value\":\"Central African Repub" +
            "lic\"},{\"Key\":\"235\",\"Value\":\"Chad\"},{\"Key\":\"56\",\"Value\":\"Chile\"},{\"Key\":\"86\",\"Value" +
            "\":\"China\"},{\"Key\":\"61\",\"Value\":\"Christmas Island\"},{\"Key\":\"61\",\"Value\":\"Cocos Is" +
            "lands\"},{\"Key\":\"57\",\"Value\":\"Colombia\"},{\"Key\":\"269\",\"Value\":\"Comoros\"},{\"Key\":\"682" +
            "\",\"Value\":\"Cook Islands\"},{\"Key\":\"506\",\"Value\":\"Costa Rica\"},{\"Key\":\"385\",\"Value\"" +
            ":\"Croatia\"},{\"Key\":\"53\",\"Value\":\"Cuba\"},{\"Key\":\"599\",\"Value\":\"Curacao\"},{\"Key\":\"" +
            "357\",\"Value\":\"Cyprus\"},{\"Key\":\"420\",\"Value\":\"Czech Republic\"},{\"Key\":\"243\",\"Val" +
            "ue\":\"Democratic Republic of the Congo\"},{\"Key\":\"45\",\"Value\":\"Denmark\"},{\"Key\":\"253" +
            "\",\"Value\":\"Djibouti\"},{\"Key\":\"1767\",\"Value\":\"Dominica\"},{\"Key\":\"1809\",\"Value\":" +
            "\"Dominican Republic\"},{\"Key\":\"670\",\"Value\":\"East Timor\"},{\"Key\":\"593\",\"Value\":\"E" +
            "cuador\"},{\"Key\":\"20\",\"Value\":\"Egypt\"},{\"Key\":\"503\",\"Value\":\"El Salvador\"},{\"Key\":" +
            "\"240\",\"Value\":\"Equatorial Guinea\"},{\"Key\":\"291\",\"Value\":\"Eritrea\"},{\"Key\":\"372" +
            "\",\"Value\":\"Estonia\"},{\"Key\":\"251\",\"Value\":\"Ethiopia\"},{\"Key\":\"500\",\"Value\":\"Fal" +
            "kland Islands\"},{\"Key\":\"298\",\"Value\":\"Faroe Islands\"},{\"Key\":\"679\",\"Value\":\"Fiji\"}" +
            ",{\"Key\":\"358\",\"Value\":\"Finland\"},{\"Key\":\"33\",\"Value\":\"France\"},{\"Key\":\"689\",\"Va" +
            "lue\":\"French Polynesia\"},{\"Key\":\"241\",\"Value\":\"Gabon\"},{\"Key\":\"220\",\"Value\":\"Gam" +
            "bia\"},{\"Key\":\"995\",\"Value\":\"Georgia\"},{\"Key\":\"49\",\"Value\":\"Germany\"},{\"Key\":\"233" +
            "\",\"Value\":\"Ghana\"},{\"Key\":\"350\",\"Value\":\"Gibraltar\"},{\"Key\":\"30\",\"Value\":\"Greec" +
            "e\"},{\"Key\":\"299\",\"Value\":\"Greenland\"},{\"Key\":\"1473\",\"Value\":\"Grenada\"},{\"Key\":" +
            "\"1671\",\"Value\":\"Guam\"},{\"Key\":\"502\",\"Value\":\"Guatemala\"},{\"Key\":\"441481\",\"Value" +
            "\":\"Guernsey\"},{\"Key\":\"224\",\"Value\":\"Guinea\"},{\"Key\":\"245\",\"Value\":\"Guinea-Bissau" +
            "\"},{\"Key\":\"592\",\"Value\":\"Guyana\"},{\"Key\":\"509\",\"Value\":\"Haiti\"},{\"Key\":\"504\",\"" +
            "Value\":\"Honduras\"},{\"Key\":\"852\",\"Value\":\"Hong Kong\"},{\"Key\":\"36\",\"Value\":\"Hunga" +
            "ry\"},{\"Key\":\"354\",\"Value\":\"Iceland\"},{\"Key\":\"91\",\"Value\":\"India\"},{\"Key\":\"62\",\"" +
            "Value\":\"Indonesia\"},{\"Key\":\"98\",\"Value\":\"Iran\"},{\"Key\":\"964\",\"Value\":\"Iraq\"},{\"K" +
            "ey\":\"353\",\"Value\":\"Ireland\"},{\"Key\":\"441624\",\"Value\":\"Isle of Man\"},{\"Key\":\"972\"" +
            ",\"Value\":\"Israel\"},{\"Key\":\"39\",\"Value\":\"Italy\"},{\"Key\":\"225\",\"Value\":\"Ivory Coa" +
            "st\"},{\"Key\":\"1876\",\"Value\":\"Jamaica\"},{\"Key\":\"81\",\"Value\":\"Japan\"},{\"Key\":\"441534" +
            "\",\"Value\":\"Jersey\"},{\"Key\":\"962\",\"Value\":\"Jordan\"},{\"Key\":\"7\",\"Value\":\"Kazakhsta" +
            "n\"},{\"Key\":\"254\",\"Value\":\"Kenya\"},{\"Key\":\"686\",\"Value\":\"Kiribati\"},{\"Key\":\"383\"" +
            ",\"Value\":\"Kosovo\"},{\"Key\":\"965\",\"Value\":\"Kuwait\"},{\"Key\":\"996\",\"Value\":\"Kyrgyzst" +
            "an\"},{\"Key\":\"856\",\"Value\":\"Laos\"},{\"Key\":\"371\",\"Value\":\"Latvia\"},{\"Key\":\"961\",\"" +
            "Value\":\"Lebanon\"},{\"Key\":\"266\",\"Value\":\"Lesotho\"},{\"Key\":\"231\",\"Value\":\"Liberia" +
            "\"},{\"Key\":\"218\",\"Value\":\"Libya\"},{\"Key\":\"423\",\"Value\":\"Liechtenstein\"},{\"Key\":\"" +
            "370\",\"Value\":\"Lithuania\"},{\"Key\":\"352\",\"Value\":\"Luxembourg\"},{\"Key\":\"853\",\"Value" +
            "\":\"Macau\"},{\"Key\":\"389\",\"Value\":\"Macedonia\"},{\"Key\":\"261\",\"Value\":\"Madagascar\"}" +
            ",{\"Key\":\"265\",\"Value\":\"Malawi\"},{\"Key\":\"60\",\"Value\":\"Malaysia\"},{\"Key\":\"960\",\"V" +
            "alue\":\"Maldives\"},{\"Key\":\"223\",\"Value\":\"Mali\"},{\"Key\":\"356\",\"Value\":\"Malta\"},{\"K" +
            "ey\":\"692\",\"Value\":\"Marshall Islands\"},{\"Key\":\"222\",\"Value\":\"Mauritania\"},{\"Key\":" +
            "\"230\",\"Value\":\"Mauritius\"},{\"Key\":\"262\",\"Value\":\"Mayotte\"},{\"Key\":\"52\",\"Value\":" +
            "\"Mexico\"},{\"Key\":\"691\",\"Value\":\"Micronesia\"},{\"Key\":\"373\",\"Value\":\"Moldova\"},{\"" +
            "Key\":\"377\",\"Value\":\"Monaco\"},{\"Key\":\"976\",\"Value\":\"Mongolia\"},{\"Key\":\"382\",\"Val" +
            "ue\":\"Montenegro\"},{\"Key\":\"1664\",\"Value\":\"Montserrat\"},{\"Key\":\"212\",\"Value\":\"Moro" +
            "cco\"},{\"Key\":\"258\",\"Value\":\"Mozambique\"},{\"Key\":\"95\",\"Value\":\"Myanmar\"},{\"Key\":" +
            "\"264\",\"Value\":\"Namibia\"},{\"Key\":\"674\",\"Value\":\"Nauru\"},{\"Key\":\"977\",\"Value\":\"N" +
            "epal\"},{\"Key\":\"31\",\"Value\":\"Netherlands\"},{\"Key\":\"599\",\"Value\":\"Netherlands Antil" +
            "les\"},{\"Key\":\"687\",\"Value\":\"New Caledonia\"},{\"Key\":\"64\",\"Value\":\"New Zealand\"},{\"" +
            "Key\":\"505\",\"Value\":\"Nicaragua\"},{\"Key\":\"227\",\"Value\":\"Niger\"},{\"Key\":\"234\",\"Val" +
            "ue\":\"Nigeria\"},{\"Key\":\"683\",\"Value\":\"Niue\"},{\"Key\":\"850\",\"Value\":\"North Korea\"},{" +
            "\"Key\":\"1670\",\"Value\":\"Northern Mariana Islands\"},{\"Key\":\"47\",\"Value\":\"Norway\"},{\"" +
            "Key\":\"968\",\"Value\":\"Oman\"},{\"Key\":\"92\",\"Value\":\"Pakistan\"},{\"Key\":\"680\",\"Value" +
            "\":\"Palau\"},{\"Key\":\"970\",\"Value\":\"Palestine\"},{\"Key\":\"507\",\"Value\":\"Panama\"},{\"K" +
            "ey\":\"675\",\"Value\":\"Papua New Guinea\"},{\"Key\":\"595\",\"Value\":\"Paraguay\"},{\"Key\":\"51" +
            "\",\"Value\":\"Peru\"},{\"Key\":\"63\",\"Value\":\"Philippines\"},{\"Key\":\"64\",\"Value\":\"Pitcai" +
            "rn\"},{\"Key\":\"48\",\"Value\":\"Poland\"},{\"Key\":\"351\",\"Value\":\"Portugal\"},{\"Key\":\"1787" +
            "\",\"Value\":\"Puerto Rico\"},{\"Key\":\"974\",\"Value\":\"Qatar\"},{\"Key\":\"242\",\"Value\":\"Rep" +
            "ublic of the Congo\"},{\"Key\":\"262\",\"Value\":\"Reunion\"},{\"Key\":\"40\",\"Value\":\"Romania\"}," +
            "{\"Key\":\"7\",\"Value\":\"Russia\"},{\"Key\":\"250\",\"Value\":\"Rwanda\"},{\"Key\":\"590\",\"Valu" +
            "e\":\"Saint Barthelemy\"},{\"Key\":\"290\",\"Value\":\"Saint Helena\"},{\"Key\":\"1869\",\"Value\"" +
            ":\"Saint Kitts and Nevis\"},{\"Key\":\"1758\",\"Value\":\"Saint Lucia\"},{\"Key\":\"590\",\"Value\"" +
            ":\"Saint Martin\"},{\"Key\":\"508\",\"Value\":\"Saint Pierre and Miquelon\"},{\"Key\":\"1784\",\"" +
            "Value\":\"Saint Vincent and the Grenadines\"},{\"Key\":\"685\",\"Value\":\"Samoa\"},{\"Key\":\"378" +
            "\",\"Value\":\"San Marino\"},{\"Key\":\"239\",\"Value\":\"Sao Tome and Principe\"},{\"Key\":\"966" +
            "\",\"Value\":\"Saudi Arabia\"},{\"Key\":\"221\",\"Value\":\"Senegal\"},{\"Key\":\"381\",\"Value\":" +
            "\"Serbia\"},{\"Key\":\"248\",\"Value\":\"Seychelles\"},{\"Key\":\"232\",\"Value\":\"Sierra Leone" +
            "\"},{\"Key\":\"65\",\"Value\":\"Singapore\"},{\"Key\":\"1721\",\"Value\":\"Sint Maarten\"},{\"Key" +
            "\":\"421\",\"Value\":\"Slovakia\"},{\"Key\":\"386\",\"Value\":\"Slovenia\"},{\"Key\":\"677\",\"Valu" +
            "e\":\"Solomon Islands\"},{\"Key\":\"252\",\"Value\":\"Somalia\"},{\"Key\":\"27\",\"Value\":\"South" +
            " Africa\"},{\"Key\":\"82\",\"Value\":\"South Korea\"},{\"Key\":\"211\",\"Value\":\"South Sudan\"},{" +
            "\"Key\":\"34\",\"Value\":\"Spain\"},{\"Key\":\"94\",\"Value\":\"Sri Lanka\"},{\"Key\":\"249\",\"Valu" +
            "e\":\"Sudan\"},{\"Key\":\"597\",\"Value\":\"Suriname\"},{\"Key\":\"47\",\"Value\":\"Svalbard and J" +
            "an Mayen\"},{\"Key\":\"268\",\"Value\":\"Swaziland\"},{\"Key\":\"46\",\"Value\":\"Sweden\"},{\"Key" +
            "\":\"41\",\"Value\":\"Switzerland\"},{\"Key\":\"963\",\"Value\":\"Syria\"},{\"Key\":\"886\",\"Value" +
            "\":\"Taiwan\"},{\"Key\":\"992\",\"Value\":\"Tajikistan\"},{\"Key\":\"255\",\"Value\":\"Tanzania\"}," +
            "{\"Key\":\"66\",\"Value\":\"Thailand\"},{\"Key\":\"228\",\"Value\":\"Togo\"},{\"Key\":\"690\",\"Val" +
            "ue\":\"Tokelau\"},{\"Key\":\"676\",\"Value\":\"Tonga\"},{\"Key\":\"1868\",\"Value\":\"Trinidad and" +
            " Tobago\"},{\"Key\":\"216\",\"Value\":\"Tunisia\"},{\"Key\":\"90\",\"Value\":\"Turkey\"},{\"Key\":" +
            "\"993\",\"Value\":\"Turkmenistan\"},{\"Key\":\"1649\",\"Value\":\"Turks and Caicos Islands\"},{\"K" +
            "ey\":\"688\",\"Value\":\"Tuvalu\"},{\"Key\":\"1340\",\"Value\":\"U.S. Virgin Islands\"},{\"Key\":\"" +
            "256\",\"Value\":\"Uganda\"},{\"Key\":\"380\",\"Value\":\"Ukraine\"},{\"Key\":\"971\",\"Value\":\"U" +
            "nited Arab Emirates\"},{\"Key\":\"44\",\"Value\":\"United Kingdom\"},{\"Key\":\"1\",\"Value\":\"Unit" +
            "ed States\"},{\"Key\":\"598\",\"Value\":\"Uruguay\"},{\"Key\":\"998\",\"Value\":\"Uzbekistan\"},{\"" +
            "Key\":\"678\",\"Value\":\"Vanuatu\"},{\"Key\":\"379\",\"Value\":\"Vatican\"},{\"Key\":\"58\",\"Valu" +
            "e\":\"Venezuela\"},{\"Key\":\"84\",\"Value\":\"Vietnam\"},{\"Key\":\"681\",\"Value\":\"Wallis and F" +
            "utuna\"},{\"Key\":\"212\",\"Value\":\"Western Sahara\"},{\"Key\":\"967\",\"Value\":\"Yemen\"},{\"Key" +
            "\":\"260\",\"Value\":\"Zambia\"},{\"Key\":\"263\",\"Value\":\"Zimbabwe\"}]\r\n")]
        public string CountryCodes {
            get {
                return ((string)(this["CountryCodes"]));
            }
            set {
                this["CountryCodes"] = value;
            }
        }
    }
}

#pragma warning restore 1591
