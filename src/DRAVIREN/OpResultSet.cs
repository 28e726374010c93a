/*
 * Keeps OpResult records in the order they were added, with lookup by index and by index plus
 * field name.
 */
using System;
using System.Collections;

    namespace DRAVIREN
    {
        public class OpResultSet
        {
            private ArrayList resultSet;

            public OpResultSet()
            {
                resultSet = new ArrayList();
            }

            public void addOpResult(OpResult res)
            {
                resultSet.Add(res);
            }

            public int getOpresultNum()
            {
                return resultSet.Count;
            }

            public OpResult getOpresult(int i)
            {
                // The test i + 1 > Count rejects an index at or past the end. With 2 records,
                // index 2 gives null.
                if (i + 1 > resultSet.Count)
                {
                    return null;
                }
                return (OpResult)resultSet[i];
            }

            public String getResultValueByName(int index, String name)
            {
                // An out-of-range index gives an empty string rather than null, so callers can
                // print the result directly.
                if (index + 1 > resultSet.Count)
                {
                    return "";
                }
                OpResult res = (OpResult)resultSet[index];
                return res.getValueByName(name);
            }

            public void releaseAll()
            {
                resultSet.Clear();
            }
        }
    }
