/*
 * Parses a reply XML string into a return code, an error message, signature text and two kinds of
 * results: one flat record from opResult and a list of records from opResultSet. parseXML walks
 * the element children of the first opRep element and dispatches on each child's name. It then
 * takes the first signData element found anywhere in the document. The constructor creates empty
 * result containers, so the getters return objects even before parsing or when a reply has no
 * results.
 */
using System;
using System.Xml;

    namespace DRAVIREN
    {
        public class BOCOMB2COPReply
        {
            private String retCode;
            private String errMsg;
            /// <summary>
            /// This is set only when parseXML fails to find opRep, alongside its -1 return.
            /// </summary>
            private String lastErr;

            private String signData;
            private String opRepData;

            private OpResult result;
            private OpResultSet resultSet;

            public BOCOMB2COPReply()
            {
                result = new OpResult();
                resultSet = new OpResultSet();
            }

            /// <summary>
            /// Returns 0 on success and -1 when no opRep element exists. Malformed XML makes
            /// LoadXml throw instead of returning. Fields that are absent from the reply keep
            /// whatever values they held before this call.
            /// </summary>
            public int parseXML(string xmlContent)
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xmlContent);

                XmlNodeList nodes;
                XmlNode opReplynode;

                nodes = xDoc.GetElementsByTagName("opRep");
                if (nodes == null || nodes.Count == 0)
                {
                    lastErr = "XML包格式错:找不到节点opRep";
                    return -1;
                }
                opReplynode = nodes.Item(0);
                String tagName = opReplynode.Name;
                if (!tagName.Equals("opRep"))
                {
                    lastErr = "XML包格式错:找不到节点opRep";
                    return -1;
                }

                nodes = opReplynode.ChildNodes;
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode node = nodes.Item(i);
                    // Whitespace, comment and text nodes between the elements are skipped, so only
                    // named children are dispatched.
                    if (node.NodeType != XmlNodeType.Element) continue;
                    if (node.Name.Equals("retCode"))
                    {
                        XmlNode valueNode = node.FirstChild;
                        // An empty element such as <retCode/> has no child, which gives an empty
                        // string instead of null.
                        retCode = valueNode == null ? "" : valueNode.Value;
                    }
                    else if (node.Name.Equals("errMsg"))
                    {
                        XmlNode valueNode = node.FirstChild;
                        if (valueNode == null)
                        {
                            errMsg = "";
                        }
                        else
                        {
                            errMsg = valueNode.Value;
                        }
                    }
                    else if (node.Name.Equals("opResult"))
                    {
                        // The old result is cleared and then replaced, so a second opResult
                        // element overwrites the first rather than merging with it.
                        releaseOpResult();
                        result = retriveOpResult(node);
                    }
                    else if (node.Name.Equals("opResultSet"))
                    {
                        releaseOpResultSet();
                        resultSet = retriveOpResultSet(node);
                    }
                    else
                    {
                        //未知节点返回，防御式编程，不做处理

                    }
                }

                // signData is searched across the whole document, not only under opRep. Only the
                // first match is kept, as its full inner text.
                nodes = xDoc.GetElementsByTagName("signData");
                if (nodes.Count > 0)
                {
                    signData = nodes.Item(0).InnerText;
                }
                return 0;
            }

            /// <summary>
            /// Turns each element child into a NamedValue of its tag and first-child value. For
            /// example,
            /// &lt;opResult&gt;&lt;amount&gt;1.36&lt;/amount&gt;&lt;memo/&gt;&lt;/opResult&gt;
            /// gives amount=1.36 and memo with an empty value.
            /// </summary>
            public OpResult retriveOpResult(XmlNode node)
            {

                OpResult result = new OpResult();

                XmlNodeList nodes;
                nodes = node.ChildNodes;
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode tmpNode = nodes.Item(i);
                    if (tmpNode.NodeType != XmlNodeType.Element) continue;

                    String textName = tmpNode.Name;
                    XmlNode textValueNode = tmpNode.FirstChild;
                    String textValue = textValueNode == null ? "" : textValueNode.Value;
                    NamedValue nv = new NamedValue(textName, textValue);
                    result.addNamedValue(nv);
                }

                return result;

            }
            /// <summary>
            /// Each element child becomes its own flat record, kept in document order, so index 0
            /// of the set is the first child.
            /// </summary>
            public OpResultSet retriveOpResultSet(XmlNode node)
            {
                OpResultSet resultSet = new OpResultSet();
                XmlNodeList nodes;
                nodes = node.ChildNodes;
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode tmpNode = nodes.Item(i);
                    if (tmpNode.NodeType != XmlNodeType.Element) continue;

                    OpResult result = retriveOpResult(tmpNode);
                    resultSet.addOpResult(result);
                }

                return resultSet;
            }

            private void releaseOpResult()
            {
                result.releaseAll();
            }
            private void releaseOpResultSet()
            {
                resultSet.releaseAll();
            }

            public string getErrorMessage()
            {
                return errMsg;
            }

            public string getLastErr()
            {
                return lastErr;
            }

            public string getRetCode()
            {
                return retCode;
            }
            public string getSignData()
            {
                return signData;
            }
            public OpResult getOpResult()
            {
                return result;
            }
            public OpResultSet getOpResultSet()
            {
                return resultSet;
            }
        }

    }
