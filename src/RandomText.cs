/*
 * Builds one random sentence from word lists loaded from semicolon-separated text assets under
 * Resources/CSV. GetWords reads each file line by line and takes the column whose index matches
 * the chosen language. It keeps only non-empty cells, stripped of trailing carriage returns. Verb
 * cells hold a singular and a plural form. GenerateSentence picks random entries, treats the
 * subject as plural depending on the article, adds plural endings, and stores the result in
 * sentence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RandomText : MonoBehaviour
{
    /// <summary>
    /// The enum order is the column index: English reads column 0, French column 1.
    /// </summary>
    public enum eLanguage { English, French }
    public eLanguage language;

    int languageID;

    public List<string> article;
    public List<string> noun;
    public List<string> subjective;
    public List<string> verbSingle;
    public List<string> verbPluriel;

    public string sentence;

    /// <summary>
    /// Lets the same load-and-generate sequence be run from the component's context menu.
    /// </summary>
    [ContextMenu("TEST")]
    private void Start()
    {
        GetWords();
        GenerateSentence();
    }

    private void GetWords()
    {
        TextAsset articleFile = Resources.Load<TextAsset>("CSV/article");
        TextAsset nounFile = Resources.Load<TextAsset>("CSV/noun");
        TextAsset subjectiveFile = Resources.Load<TextAsset>("CSV/subjective");
        TextAsset verbFile = Resources.Load<TextAsset>("CSV/verb");

        languageID = (int)language;

        #region Article
        article = new List<string>();
        // The file is split on '\n', so a Windows line end leaves a '\r' at the end of each line's
        // last cell.
        for (int i = 0; i < articleFile.text.Split('\n').Length; i++)
        {
            // Lines without ';', such as a trailing blank line, are skipped. Any other line needs
            // at least languageID + 1 columns.
            if (articleFile.text.Split('\n')[i].Contains(";") && articleFile.text.Split('\n')[i].Split(';')[languageID] != string.Empty)
            {
                article.Add(articleFile.text.Split('\n')[i].Split(';')[languageID]);
                int last = article.Count - 1;
                // Example: "the\r" becomes "the". The loop removes every trailing '\r', and stops
                // on an empty string.
                while (article[last].Length > 0 && article[last][article[last].Length - 1] == '\r')
                {
                    article[last] = article[last].Substring(0, article[last].Length - 1);
                }
            }
        }
        #endregion

        #region Noun
        noun = new List<string>();
        for (int i = 0; i < nounFile.text.Split('\n').Length; i++)
        {
            if (nounFile.text.Split('\n')[i].Contains(";") && nounFile.text.Split('\n')[i].Split(';')[languageID] != string.Empty)
            {
                noun.Add(nounFile.text.Split('\n')[i].Split(';')[languageID]);
                int last = noun.Count - 1;
                while (noun[last].Length > 0 && noun[last][noun[last].Length - 1] == '\r')
                {
                    noun[last] = noun[last].Substring(0, noun[last].Length - 1);
                }
            }

        }
        #endregion

        #region Subjective
        subjective = new List<string>();
        for (int i = 0; i < subjectiveFile.text.Split('\n').Length; i++)
        {
            if (subjectiveFile.text.Split('\n')[i].Contains(";") && subjectiveFile.text.Split('\n')[i].Split(';')[languageID] != string.Empty)
            {
                subjective.Add(subjectiveFile.text.Split('\n')[i].Split(';')[languageID]);
                int last = subjective.Count - 1;
                while (subjective[last].Length > 0 && subjective[last][subjective[last].Length - 1] == '\r')
                {
                    subjective[last] = subjective[last].Substring(0, subjective[last].Length - 1);
                }
            }
        }
        #endregion

        #region Verb
        verbSingle = new List<string>();
        verbPluriel = new List<string>();
        for (int i = 0; i < verbFile.text.Split('\n').Length; i++)
        {
            if (verbFile.text.Split('\n')[i].Contains(";") && verbFile.text.Split('\n')[i].Split(';')[languageID] != string.Empty)
            {
                // A verb cell must contain '[' followed by singular and plural forms separated by
                // a comma. Example: "[eats,eat]" gives "eats" here.
                verbSingle.Add(verbFile.text.Split('\n')[i].Split(';')[languageID].Split('[')[1].Split(',')[0]);
                verbPluriel.Add(verbFile.text.Split('\n')[i].Split(';')[languageID].Split('[')[1].Split(',')[1]);

                int last = verbPluriel.Count - 1;
                while (verbPluriel[last].Length > 0 && verbPluriel[last][verbPluriel[last].Length - 1] == '\r')
                {
                    verbPluriel[last] = verbPluriel[last].Substring(0, verbPluriel[last].Length - 1);
                }
                // After any '\r' is stripped, the plural still ends with the closing bracket.
                // Example: "eat]\r" becomes "eat]" and then "eat".
                verbPluriel[last] = verbPluriel[last].Substring(0, verbPluriel[last].Length - 1);

            }
        }
        #endregion
    }

    public void GenerateSentence()
    {
        // Random.Range with int bounds excludes the maximum, so each index is valid for its list.
        int a = Random.Range(0, article.Count);
        int n1 = Random.Range(0, noun.Count);
        int n2 = Random.Range(0, noun.Count);
        int s1 = Random.Range(0, subjective.Count);
        int s2 = Random.Range(0, subjective.Count);
        int v = Random.Range(0, verbSingle.Count);

        // Every article except the first one in the list makes the subject plural, so the order of
        // rows in the article articleFile matters.
        bool isPluriel = a != 0;

        // Singular and plural lists were filled row by row together, so index v names the same
        // verb in both.
        List<string> verbs = isPluriel ? verbPluriel : verbSingle;

        // The pattern is article, first noun, verb, second noun. A plural first noun gets no
        // ending if it already ends in 's', "x" if it ends in "au", and "s" otherwise. Example: a
        // = 1 and "cat" gives "cats". The second noun is left bare in English. In French it is
        // prefixed with "des " and pluralised by the same rule, so "bateau" gives "des bateaux".
        sentence = string.Format("{0} {1} {2} {3}.", article[a], string.Format("{0}{1}", noun[n1], isPluriel ? noun[n1][noun[n1].Length - 1] == 's' ? "" : noun[n1][noun[n1].Length - 1] == 'u' && noun[n1][noun[n1].Length - 2] == 'a' ? "x" : "s" : ""), verbs[v], string.Format("{0}{1}", languageID == 0 ? "" : "des ", string.Format("{0}{1}", noun[n2], languageID == 0 ? "" : noun[n2][noun[n2].Length - 1] == 's' ? "" : noun[n2][noun[n2].Length - 1] == 'u' && noun[n2][noun[n2].Length - 2] == 'a' ? "x" : "s")));
    }
}
