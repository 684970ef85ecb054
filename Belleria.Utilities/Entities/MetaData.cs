/*
 * Document metadata kept as values in one Hashtable, covering descriptive fields such as author
 * and title plus input path, output path and document name. Every property reads and writes its
 * own key in Info, so replacing Info through its setter replaces all of them at once.
 */
using System;
using System.Collections;

namespace Belleria.Utilities.Entities
{
    public class MetaData
    {
        Hashtable info = new Hashtable();

        public Hashtable Info
        {
            get { return info; }
            set { info = value; }
        }

        public String Author
        {
            // A key never set reads back as null, and a non-string placed directly into Info under
            // this key makes the cast throw InvalidCastException; the other properties behave the
            // same way.
            get { return (string)Info["Author"]; }
            set { Info["Author"] = value; }
        }

        public String Title
        {
            get { return (string)Info["Title"]; }
            set { Info["Title"] = value; }
        }

        public String Subject
        {
            get { return (string)Info["Subject"]; }
            set { Info["Subject"] = value; }
        }

        public String Keywords
        {
            get { return (string)Info["Keywords"]; }
            set { Info["Keywords"] = value; }
        }

        public String Creator
        {
            get { return (string)Info["Creator"]; }
            set { Info["Creator"] = value; }
        }

        public String Producer
        {
            get { return (string)Info["Producer"]; }
            set { Info["Producer"] = value; }
        }

        public String PathIn
        {
            get { return (string)Info["PathIn"]; }
            set { Info["PathIn"] = value; }
        }

        public String PathOut
        {
            get { return (string)Info["PathOut"]; }
            set { Info["PathOut"] = value; }
        }

        public String NameDocument
        {
            get { return (string)Info["NameDocument"]; }
            set { Info["NameDocument"] = value; }
        }

    }
}
