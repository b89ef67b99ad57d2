/*
 * Describes one named, typed argument with an optional description and default value. It is built
 * from raw strings or from a parsed meta-text line, and it renders default-value text and a
 * trailing description comment from that data.
 */
using System;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
	public class ArgumentDescriptor : Entity
	{
		public ArgumentDescriptor(string name, string type, string doc)
		{
			Name = name;
			this.Type = type;
			// A leading "|" is stripped before a leading "-", each at most once, trimming after
			// each cut: "| - item count" becomes "- item count" and then "item count".
			if (!string.IsNullOrEmpty(doc))
			{
				if (doc.StartsWith("|"))
					doc = doc.Substring(1).Trim();
				if (doc.StartsWith("-"))
					doc = doc.Substring(1).Trim();
			}
			this.Description = doc;
		}


		
		public ArgumentDescriptor(MetaTextLine l)
		{
			Name = l.Key;
			this.Type = l.KeyValue;
			var doc = l.Documentation;
			if (!string.IsNullOrEmpty(doc))
			{
				if (doc.StartsWith("|"))
					doc = doc.Substring(1).Trim();
				if (doc.StartsWith("-"))
					doc = doc.Substring(1).Trim();
			}
			this.Description = doc;
			MetaTextLine def;
			// A child node keyed "Default" supplies the default; without it HaveDefault stays
			// false, so GetDefaultTypeValue falls back to text based on the type.
			if (null != (def=l.QueryNode("Default"))){
				DefaultValue=def.KeyValue;
				HaveDefault=true;
			}else
				HaveDefault=false;
		}

		public string DefaultValue{get;set;}

		
		public string GetDefaultTypeValue(bool isForSend=false)
		{
			if (HaveDefault)
				return DefaultValue;
			else
			{
				// For sending, known types give literal empty values; otherwise known types give a
				// "*" placeholder. An unknown type such as "foo" gives "<foo.>" or "* ;<foo.>".
				if (isForSend)
				{
					switch(this.Type)
					{
						case "string":
							return "\"\"";
						case "int":
							return "0";
						case "bool":
							return "False";
						case "list<string>":
							return "{}";
						case "map<string>":
							return "{}";
						case "list<int>":
							return "{}";
						case "set<string>":
							return "{}";
						case "set<int>":
							return "{}";
						case "message":
							return "";
						case "vector<byte>":
							return "{}";
						default:
							return "<" + this.Type + ".>";
					}
				}
				switch(this.Type)
				{
					case "string":
						return "*";
					case "int":
						return "*";
					case "bool":
						return "*";
					case "list<string>":
						return "* ; {}";
					case "map<string>":
						return "* ; {}";
					case "list<int>":
						return "* ; {}";
					case "set<string>":
						return "* ; {}";
					case "set<int>":
						return "* ; {}";
					case "message":
						return "";
					case "vector<byte>":
						return "*; {}";
				}
				return "* ;<" + this.Type + ".>";
			}
		}

		public string GetDescriptionComment()
		{
			if (!string.IsNullOrEmpty(Description))
				return " ; " + Description;
			else
				return "";
		}


		public bool HaveDefault{get;set;}
		
		public string Type{get;private set;}
		

		public string Description{get;private set;}
		
		public override string ToString()
		{
			return Name + " : " + Type;
		}
		
	}
}
