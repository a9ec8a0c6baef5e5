/*
 * Invents names with a character Markov model trained on star names. The constructor splits each
 * entry into lowercase words at least order long. It maps each order-length substring to every
 * full tail that follows it. Next seeds from a random n-gram of a sample word. It then keeps
 * appending a random tail for the word's last n-gram until the result is as long as that sample or
 * no tail exists.
 */
using System;
using System.Collections.Generic;

public class Markov {

	/// <summary>
	/// Commas stay attached to their words, and repeated entries add their tails twice, making
	/// those tails likelier.
	/// </summary>
	static readonly string[] samples =  {
		"Alpheratz Sirrah delta Peg", "Mirach", "Almach", "Adhil", "Sadal Melik", "Sadal Suud", "Sadachbia", "Skat Scheat Seat", "Al Bali", "Ancha", "Situla", "Altair", "Alshain", "Tarazed", "Al Thalimain", "Al Thalimain", "Choo Tchou", "Hamal", "Sheratan", "Mesarthim", "Botein", "Capella", "Menkalinan", "Prijipati", "Maaz", "Sadatoni", "Kabdhilinan", "Arcturus", "Nekkar Nakkar", "Seginus", "Mirak, Izar, Pulcherrima", "Muphrid", "Alkalurops", "Acubens", "Tarf", "Asellus Borealis", "Asellus Australis", "Tegmine", "Cor Caroli", "Chara", "Sirius", "Mirzam", "Muliphein", "Wezen", "Adhara", "Furud", "Aludra", "Procyon", "Gomeisa", "Al Giedi", "Dabih", "Nashira", "Deneb Algiedi", "Canopus", "Miaplacidus", "Avior", "Scutulum Aspidiske", "Schedar Shedir", "Caph", "Tsih Cih", "Ruchbah Rukbah", "Segin Navi", "Achird", "Rigel Kentaurus Rigilkent", "Hadar Agena", "Muhlifain", "Menkent", "Ke Kwan", "Alderamin", "Alfirk", "Er Rai", "Kurhah", "The Garnet Star", "Menkar Menkab", "Diphda Deneb Kaitos", "Kaffaljidhmah", "Baten Kaitos", "Schemali", "Mira", "Phact of Phaet", "Wezn Wazn", "Tsze", "Gemma Alphecca", "Nusakan", "Alchibah", "Kraz Tso Hea", "Gienah", "Algorab", "Minkar", "Alkes", "Acrux", "Mimosa", "Gacrux", "Deneb", "Albireo", "Sadr", "Gienah", "Ruchba", "Azelfafage", "Sualocin", "Rotanev", "Deneb Al Dhanab al Dulfim", "Thuban", "Rastaban", "Eltanin", "Nodus Secundus Altais", "Tyl Kin Yu", "Kaou Pih", "Edasich", "Giauzar", "Arrakis", "Kuma", "Grumium", "Alsafi", "Dziban", "Kitalpha", "Achernar", "Cursa", "Zaurak", "Rana", "Azha", "Acamar", "Beid", "Keid", "Angetenar", "Castor", "Pollux", "Almeisan Alhena", "Wasat", "Mebsuta", "Mekbuda", "Propus Tejat prior", "Tejat Tejat posterior", "Al Na'ir", "Al Dhanab", "Ras Algethi", "Kornephoros", "Sarin", "Maasim", "Marfik", "Cujam", "Alphard Cor Hydrae", "Minhar al Shuja", "Ukdah", "Al nair", "Regulus, Cor Leonis Kalb", "Denebola", "Al Gieba", "Zozma", "Ras Elased", "Adhafera", "Coxa Chort Chertan", "Tsze Tseang", "Alterf", "Rasalas", "Praecipula", "Arneb", "Nihal", "Zuben El Genubi", "Zuben Eschamali", "Mulu-lizi", "Zubenhakrabi Zubanalakrab", "Men", "Vega", "Sheliak Shelyak", "Sulafat", "Aladfar", "Al Athfar", "Ras Alhague", "Cheleb Celbalrai", "Yed Prior", "Yed Posterior", "Sabik", "Marfik", "Betelgeuse", "Rigel", "Bellatrix", "Mintaka", "Alnilam", "Alnitak", "Na'ir al Saif", "Saiph", "Heka Meissa", "Thabit", "The peacock star", "Markab Marchab", "Scheat", "Algenib", "Enif", "Homam", "Matar", "Baham", "Sadalbari", "Mirfak Marfak", "Algol", "Menkib", "Atik", "Ankaa", "Al Rescha Rischa", "Fum al Samakah", "Fomalhaut", "Naos", "Asmidiske", "Rukbat", "Arkab", "El Nasl", "Kaus Media", "Kaus Australis", "Ascella", "Kaus Borealis", "Nunki", "Antares", "Graffias Acrab", "Dschubba", "Sargas", "Shaula", "Jabbah", "Al Niyat", "Lesath Lesuth", "Jabhat al Akrab", "Unuk Al Hay Unukalhai", "Chow", "Alya", "Aldebaran", "El Nath", "Primus Hyadum", "Ain", "Alcyone", "Atlas", "Electra", "Maia", "Merope", "Taygeta", "Pleione", "Celaeno", "Asterope", "Mothallah Caput Trianguli", "Atria", "Dubhe, Dubh, Dubb, Alruccabah", "Merak Mirak", "Phad Phecda", "Megrez", "Alioth", "Mizar", "Alcor", "Alkaid Benetnasch", "Al Haud", "Talitha Borealis Dnoces", "Talitha Australis", "Tania Borealis", "Tania Australis", "Alula Borealis", "Alula Australis", "Muscida", "Polaris", "Kochab Kokab", "Pherkab", "Yildun", "Suhail Regor", "Markab", "Suhail", "Tseen Ke", "Spica Azimech", "Zavijava Alaraph", "Porrima", "Auva", "Vindemiatrix", "Heze", "Zaniah", "Syrma"
	};


	List<string> sampleWords = new List<string> ();
	List<string> used = new List<string>();
	/// <summary>
	/// Keys are n-grams; each list keeps every tail that followed the key, duplicates included.
	/// </summary>
	Dictionary<string, List<string>> chains = new Dictionary<string, List<string>>();

	int order;
	int minLength;

	FastRandom _random = new FastRandom ();

	/// <summary>
	/// order is the n-gram length; minLength is stored and not read in this class.
	/// </summary>
	public Markov (int order, int minLength) {
		this.order = order;
		this.minLength = minLength;

		// Build model
		foreach (string constellation in samples) {
			
			// get individual stars
			string[] names = constellation.Split(' ');
			foreach (string name in names) {
				// Shorter words hold no n-gram, so they are left out of sampleWords too.
				if (name.Length < order) {
					continue;
				}
				string thisName = name.ToLower ();
				sampleWords.Add (thisName);

				// Build dictionary ngram[order] == [n]
				for (var i = 0; i < thisName.Length - order; i++) {
					string s = thisName.Substring (i, order);
					if (!chains.ContainsKey ((s))) {
						chains.Add (s, new List<string> ());
					}
					List<string> suffixes;
					if (chains.TryGetValue (s, out suffixes)) {
						// The value is the whole rest of the word, so one pick can copy a full
						// tail.
						suffixes.Add (thisName.Substring (i + order));
					}
				}	
			}
		}
	}

	public void Reset () {
		used.Clear ();
	}

	public string Next () {
		string word = string.Empty;

		int tries = 0;
		while (tries++ < 100) {
			// If order exceeds every word, sampleWords is empty and this modulo throws.
			var sampleIndex = _random.Next () % sampleWords.Count;
			string _current = sampleWords [sampleIndex];
			// Precedence makes this (random % length) minus order, so length 6, order 2 and
			// remainder 5 give start 3; clamping keeps the n-gram inside the word.
			var beg = _random.Next () % _current.Length - order;
			if (beg < 0) {
				beg = 0;
			}
			// The seed n-gram only chooses the first tail and is not itself added to word.
			string _chain = _current.Substring (beg, order);
			// A tail can push word past the sample's length, since the check runs only between
			// appends.
			while (word.Length < _current.Length) {
				
				// Because _chain is order long, this is always below zero and becomes 0.
				beg = _random.Next() % _chain.Length - order;
				if (beg < 0) {
					beg = 0;
				}
				// _chain is always order long, so the key is the whole of it: the word's last n-gram.
				string _link = _chain.Substring (beg, order);
				if (!chains.ContainsKey (_link)) {
					break;
				}
				List<string> _gram;
				if (chains.TryGetValue (_link, out _gram)) {
					int rnd  = _random.Next () % _gram.Count;
					word += _gram [rnd];
					_chain += _gram [rnd];
					// Only the last order characters remain as the next key, so "mi" plus tail
					// "rach" leaves "ch".
					_chain = _chain.Substring (_chain.Length - order);
				}
			}

			// A sample whose n-gram has no continuation gives no word; another sample is tried.
			if (word.Length > 0) {
				break;
			}
		}

		// After 100 failed tries word is empty and is still recorded and returned; Reset clears
		// the record.
		used.Add (word);
		return word;
	}
}
