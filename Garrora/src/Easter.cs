/*
 * Returns one of three fixed multi-line text blocks at random, and plays a fixed series of console
 * tones on a separate thread. The two parts share no state. Developers rebuilds its list and makes
 * a new random generator on every read. Play starts a fresh thread that runs PlayTheme from its
 * first tone to its last. Neither path depends on the other, so the members can be called in any
 * order and any number of times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace Garrora
{
    /// <summary>
    /// Instances hold no fields of their own, and the three constants belong to the type. Creating
    /// several instances therefore changes nothing about what Developers returns or what Play
    /// plays.
    /// </summary>
    public class Easter
    {
        /// <summary>
        /// The @ prefix turns off escape processing, so every character and line break between the
        /// quotes is kept as written. The opening quote is followed directly by a line break, so
        /// the value starts with a newline and ends with one after its last line. The exact
        /// line-break characters follow the source file's own line endings. Developers adds this
        /// block third, so it is returned when the random index is 2.
        /// </summary>
        private const string Rowan = @"
~~~~~~~~~~~~~~~~~~~~~~::~~:::~~~::~~~~~:~~:::::::::~:::~::::::::::::::::::::::::
~~~~~~~~~~~~~~~~~~~~:~~:~:~~~~:::::::~::::::::::::::::::::::::::::::::::::::::::
~~~~~~~~~~~~~~~~~~:~~~~~~:~:~~::~~~::::::~:::~::~:::::::::::::::::::::::::::::::
~~~~~~~~~~~~~~~~~~~~~~~~~~~:~:~~~~:~~~::~~::::~:::::::::~:::::::::::::::::::::::
~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~:~~~~:~~::~~~~~:::::~:::~:::~::::::::::::::::::::
~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~++?=+?=+=~~~~::::::::::::::::~::::::::::::::
~~~~~~~~~~~~~~~~~~~~~~~~:~~~+?Z8DDDDDDDDDDDD8Z7+~::::~~::::::::::::~::::::::::::
~~~~~~~~~~~~~~~~~~~~=~~~~78DDDDDDNNNNNNNDDDNDDDDD$+~~~::~:~:~:~:~:::::~:::::::::
~~~~~~~~~~~~~~~~~~~~=+7ZDND8DDDDNNNNNNNNNNNNNNDD88OOZ?=:~~~:::~::~~:::::::::::::
~~~~~~~~~~~~~~~~~==?8DDNDDDDDDDDDDDDNNNNNNNNNNDDD88O8DD7=~~~:::::~::~:~:::::::::
~~~~~~~~~~~~~~~~+ZDDNDNNDDDNDNDDDDNDNNDNNNNNNNNDDDD8OO88D7=~:::~:~:~:~:::::~~:~:
~~=~~~~~~~~~~~+78NDDDDD8OO8888DDNNNNNNNDNDDDDDDDD8OO8DD88D8$+~~:~~~:~:~~:~:~~~:~
~~=~~~=~~~~==7DDD8888OZ$$$$$$$ZZZOOOO88888OOOZ$ZZ8Z77ZZ888DDD=~~~~~::::::~~~~:::
~=~~~~~~~===$DDDDDDOZ$$$$77$77$$$$$$$$$$$$$$$7$7I?I????I7ZO8DDZ+~~~:~~::~~~~~:::
~==~=~~=~=?ODDDDD8ZZ$$$$$$7777777777777II77IIIIIII??++++?I$O888O?~~~~~::~~~~:~~~
===~~~~~=+ZDDDDD8Z$$$$$$$$77$$777777I7IIIIIII?????++++++++?IOD888=~~~~~~~~~::~::
==~=~~==+$D8DDDDZ$$$$$$$7$$77$$$$77777IIIII?????++++====+==+?O8DOO+~~~~:~~~~~~~~
=========8DNDDD8OZ$$$$$$$$$$$$$$77777IIIII???????+++=+======+IO88OZ=~~~~~~~~~~~~
========7DNDDDD8OZ$$$$$$$$$$$$$777777IIIIIII???++++=+==~=====?$OO8O$~~~~~~~~~~~~
=======+8NDNNDD8OZ$$$$$$$$$$$7$7777IIIIIIII?I????++==~~======+$OO88O?=~~~~~~~~~~
=======INDDNNND8OZZ$$$$$$$$$$77777IIIIII7IIII????++====~==~~=+7OOO88I~~~~~~~~~~~
======+7NNDNNDD8OZZZ$$$$$$$$7$777IIIIII7I77IIII??++=======~~~=7ZZ888$~~~~~~~~~~~
=======IDNNNNDDOZZZZ$$$$$$Z$$$$777IIIII77777II?+++=~~~~~~~~~==7ZOO88$~~~~~~~~~~~
=======?DNNNNN8OZZZZZ$$$Z$$$$$$777IIIIII777III?+++=~~~~~~~~~~=?ZOO887~~~~~~~~~~~
=======?DNNNN8OOZZOZZ$ZZZOZZZ$$$77IIII?777III??++=+=====~~~~=~+ZO88OI~~~~~~~~~~~
=======+DNNNNOOOOZZO8888888D88OOZ$$7II?777I?IIIII??????++~~~===$888O==~~~~~~~~~~
=======+DNNNNOZOOODDDDDDDDD888888OZ$7II77I?II7OO888OZ$$$7II====IO88O=~~~~~~~~~~~
=======+ZNNNNOOZ88D8888OZZZZOO8DD88ZZ$777I???I7$$OOO88ZZZ7II?==IZO8$~~~=~~~~~~~~
========$DNNNOZOO8DD88DDNNNNNNDNNND8OZ$I??++I$ODDD8OZ$II?+++??=IO8D==~~~~~~~~~~~
=======+DDDNNOZZO88DNNNDDNNNIZONDNND8Z$?+==?OOO888NDD8Z?$??+===7887?=~~~=~~=~~~~
====+=+=DNDNDZZZOO8DDDDDD8D88O8DDDD88O7?=~+IZ8D8O8888:7ZO7+=~~=$8OO7=~==~~=~====
+==++==?DZ8NNZZZZZOOOO8888OO88888DD8OZ7?===+?$ZOZZZ7I?~==++=~~=Z8ZZ$=~=~========
++++===OOODNDZZZZZZZOOOOO8OOOO88888OO$7?+==??7I7$$7I?+=======~=ZD8$Z========~===
+===++=OODNMDZZZZZZZZZOZZOOOOOOOOOOOZ$7+++===+??II??I?+===+==~=$O$?O===~===~===~
++++==+O8DNDDZZZZZ$ZZZZZZZOZZOOOOOZO$$I?+=====++????I?++=====~=$8$+Z+===========
++==++=O8DND8ZZZZZZZZZZZZZZZOOOOOOOZ$$I+======+??++??+++==~~=~=$OZ+$============
=++++++$ODZO8OOOOOZZZZZZZZOOOO888OZ$$7I?=====+????+++++==~~~==+$OO?7============
++++++++OZZO8DOOOOOOOZZZZOO88DD8OO$$$$I+=+=+?777I+++=======~==$7I?I+============
+++++++++OOOOD8O8OOOOOOOOO88DD8ZZZZZ$$I?=====I777??++=+=====+?I+=I+=============
+++++++++?O88D8O88OOOOOOO88D88DDND8OZ7I+==+=?+?7$7?+=====+==I$II?+==============
+++++++++++++7D888888OOOOO888888D8D8OZZI????????I$7?+=~===++I$?=+===============
++++++++++++++8DD8888OOO8D88D8888888O$Z7??II??II?+$7?+==+++?$?+=================
++++++++++++++$DDDDD8OO8NDDDDD8D8OOZZ8Z$$77$$7$7$7I$I+=+?II7?===================
++++++++++++++I8DDDD8OO8DDDDD8888O8OO88$ZZ$$$$7$$$7I?+=I7I77++==+=====++========
+?+++++++++++++DDDNND8O888DNNNNDO8OZZOOZ$7$II7Z8OOZ7+=?77I7$+============+++=++=
+??+++?++++++++ZDDDND888DD88888D88DDD88OOZ$ZII?IZ8$7?I777IZ?++=====+=======+++==
???+?+?++++++++IDNNNNND8DD888O88O8OOZZZ$$II?+???I$Z$I$$7Z7$=+=++++=++=+==+=+++++
+?+?+???++++++++7DNNNNNNNDD888888ZZZZZ$Z$$III???$$8$$ZZ7ZO?=+++++++=+++==++=+=++
?????????++++++++7NNNNDDNNDD88888OOOZOZ$$ZI??+?77$7$Z8$ZZ?++++==+=+=++++++++++++
????????????++?+++DNNNNNNDDD888888OOOZ$$7II?I?7$IZZ$ZZZO?+=+++=++++++++++++++=++
??????+???????++++DNNNNNNDDDD8D8O8ZZZZZ$I7II$7??7ZZZZO$7++++++++++++++++++++++++
??????????????????ODDDNNNNDNNDNDD88OZ$ZZZ$7$$Z$$$ZZOO$7?++++++++++++++++++++++++
??????????????????ODNDNNNNNNNNNDDD88OZZZZZZZZOZOOOO$$$I?++++++++++++++++++++++++
?????????????????DO8DDDDDNMNNNNNDDDD8888O8ZOOZ88Z7Z$77?+++++++++++++++++++++++++
?????????????7DDMZO8DDDDDDDDNNMNNDDDDDDD88D888Z$$$I$7??++++++++++?++++++++++++++
?I??I??IDNNNMMNMZO888DDDDDDDDDDNDDNDNNNDD88$77Z$7$$II??INND?+++++++?++++++++++++
II??IONNMNMMMMNDZO88D8D8DDDDNDDD88OOOZZ$$7II7$7$77III????$MMN?++++++?+++++++?+++
I?7DMMMNMMMMMMMOZO88D8DDDDDDDDDDD8ZZZZZ$$$$77I7777I??7????7DNDN???++?+?+++++++++
MNMMMMMMMMMMMMMDO8888DDDDDDDDDNDDDO$$ZZ$$777I7IIIII???????IDNNNDND?????++++++??+
NMMMMMMMMMMMMMMMO8888DDDDDDDDDDDDD8OZZ$777777IIIII????????7NNNNNNNND??+?++?+++??
MMMMMMMMMMMMMMMMD8888DDDDDDDDDDDD88OOZ$$77I7I7III?I???????DNNNNNNNNNND??????????
MMMMMMMMMMMMMMMMMD88DDDDDDDDDDD88OOOZZZ$777777IIIIIII????DNNNNMNNNNNNNNNI??+???+
MMMMMMMMMMMMMMMMMMD8DDDDDDDDDDD88OZZZ$$$7777777IIIIIII?INNNNNMNNNNNNNNNNNNO?????
MMNMMMMMMMMMMMMMMMMDDDDDDD8DDDDDD8OZZ$$7777777777IIIIIZNNNNNMMMNNNNNNNNNNNNNNI??
MMMMMMMMMMMMMMMMMMMMNNNDDDDDDD8D88OOZ$$$$$$$7777777$ONNNNMNMNMMNNNNNNNNNNNNNNNDO
MMMMMMMMMMMMMMMMMMMMMMNNDDDDDDDD88OOZZZZZZ$$77$$$O8NNMNNMMMNNMMNNNMNNNNNNNNNNNNN
MMMMMMMMMMMMMMMMMMMMMMMNND8DDDDDD8888OOOOZZ$ZO8DDNMMMMMMMNMMMMMNMNMNMNNNNNNMMMNN
MMMMMMMMMMMMMMMMMMMMMMMMMMD88DDDDDDDDDDD888DDNNNNMNMMMMMMMMNMMMNNNMNMNMMNMNNNNNN
MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMNNNNNNNNNDDDNNMMMMMMMMMMMMMMMMMMMMNMMNMMNNNMNNNMMM
MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMNNNNNMMMNNMMM
MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMNNMMMMNNMNNMMNMMMM
MMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMMNNMMMMNMNMMMNMMMMM
                                                                 Rowan
";
        /// <summary>
        /// Second block, in the same verbatim form. It is reached only through Developers, which
        /// treats all three blocks alike, so its width and height matter only to whatever prints
        /// the returned text. It is added second and is returned for index 1.
        /// </summary>
        private const string Ellis = @"
~~~:~:~~~:~~:~:~~:::~~:::::::::::::::::::::~:::::::::::::::::::::::::::::::::::,
~~~~~~~~~~~:::~~~~:~:~:~:::::::::::::::::::::::~::::::::::::::::::::::::::::::::
~~~~~~~~~~~~~~~~~::~~~::::::::~~:::~:::::::::::~::::::::::::::::::::::::::::::::
~~~~~=~~~~~~~~~~~~~:~:::~::::::~::::~:::::::::::::::::::::::::::::::::::::::::::
~~~~==~=~~~~==~~~~~~~~~~~~~::~~~~::::::::::::::::::::::::~::::::::::::::::::::::
~~=====~====~======~~=~~~~~~~::~~~::::::::~::::::::::::~:~::::::::::::~:::::::::
~=~===============+======~=~~Z:~I?~~::+$??~~:::::::::::::::~::::::::::::::::::::
===============+====+===+==IOD8ODDD8?Z8DDDD7II~~:::::::::::::~::::::::::::::::::
============+++++++++++++8ODNDNNNNNDNNNNNDNDDDDD~:::::::::::::::::::~::::~::::::
+=======+===++++++++++++7DDNNNNNNNNNNNNNNNNNNDNDD8Z=:::::::~:~:~~:~:::::::::::::
===++==++++++++++++??OI8NNNMNMNMNNNNMNNNMMNNNMDDNNND~~+~:~~::~~::::~:~:::~:~::::
====+=+++++++++?+?+??IDNNNNNNNNNNNNNNNNNNNNNNNNNMNDDNO$~~:~~~:~~~~~~~~~~::~~::~:
+==++++++++?+????+?$DDNNNNMNDDDDDD888OZZOZOZZ8O8DNNNNND=~~~~~~~~~~~~~~~::~~~~~:~
+++++++++++?+?????IONDNND8ZZ$$$$$$$$7$7777$77777$$ONNNND~~~~~~~~~~~~~~~~~~~~~~~:
+++++???+++???????ZDNNMO7$$$7$7777I7IIIIII77I$7I7II$8NND$~~~~~~~~~~~~:~~~~~~:~~:
++++++++?+?+??????DDND$7$$777777I77III777?IIIIIIII7I7ONDD=~~~~~=~~~~~~~~~~~~~~~:
++++++++?????????8DND$77777$7I77777III777I777?I7II?II7DNDD==~~~~~~~~~~~~~~~~~~~~
++++????++??????IDNDZ7777$777777I7IIII777I7II7IIIII?II8DNDO=~=~~~~~~~~~~~~~~~~~~
+++?+??????????I$ND8Z$7$$77777$77III7I7I7I77I7II7IIIIIZ8DDD===~=~~~~~~~~~~~~~~~~
+?++??????????IIDND8Z$7$777777I7777777I7777II777IIIIII$88DD~=~~==~~~~~~~~~~~~~~~
+?++????????II?7NNDOZ$$Z$$7$777II77777777II?IIII7II7II78DD8?==~==~~~~~~~~~~~~~~~
+?+????????IIII$DDDO$$Z$Z$77777777777II777III7I7III77IIZ8DD8=======~~~~~~~~~~~~~
+?+?????IIIIIIIDDD8Z$Z$Z$7$Z$$$777777I7I7777I$$7777IIII7OD88+=====~===~~~~~~~~~~
??????I???IIII78ND$$ZZZ$$ZOO888ZZ$$$$II7$$ZOO8OOZ$$777II788D++=======~==~=~~~==~
???????IIIIII77ODD$$Z$$OZOOOOO8OOZZ$$777$$ZZOZZZ$$77777IIZ8D?===+=====~~=~=~~~~~
?????I??IIIIII7ZDDZZZZZOOOZZZOZO88OZZ$7$$ZZOOOZZ$$$$$7$I77DD7+=======~===~===~~~
???????IIIII7II$DD$OZZZ8OZO88888O7DOZ$$$$$7Z8+II$7??7$$7?IZ8I++================~
??????IIIIIII777DZZ8OO8888DNNNDDDD8$Z$$ZI$ZO8OIIOZ7?7IIIO7Z87+++=+=+============
??II?IIIIII7I777DNDD8888DDDDD88D88D8OZ$$8ZZZOOZ$Z7I??I+7=$D8Z$7++===============
?????IIIIII77ODO88O?OO8OOO8OO8D888OOO$$$Z+ZZOOZ$$7$I+=++~7ZO$Z8$+++===========~~
?????IIIII777NDD88ZZOZZOOO88O8OOOZ8ZZ$$$7Z?$ZZZZ$$7I7+~7$7$87ZZO+++============~
????IIIIII777DDD88OZZZOZOOZOOOZOO8OZ$$7$$$ZZ$$$$$$Z$$$$$$$$8$7OZ+++=+===========
?????II?II7778DDO8ZZOOZZZZZZZOOOO8OO$7777$$$$$$$7$$$$$7$$7$8$7O$+++=============
?????IIIIII7778D88$ZOO88ZZZ$ZZZ88OZZ$$777$$$$$7$$777$$7$$$$OO$O$+++=+===+=======
?????IIIII7I77ZD88ZZOOOZOZ$Z$ZZ88ZOOOZ$$$$$$Z$77777$7$$7$7OOO$OI?++++=+=========
??I?IIIIIIII777OZ8OZZOOOZZOZZZO888NN8OZZ8NOZ$Z$$777$$7$7$Z8ZZ$Z++++++=+===+=====
???IIIIIIII7I77ZOO8ZZOZOOOZZOOOOOO88888OZZZZ$$$$7$$77$777OO$77$??++++++=+=======
??I??IIIIII7I77ZZZDZOOOZOZZZZZOODD888OOOO888ZZ$$7$7$$$$$Z88Z$Z$?++++++++++==++==
????IIIIIII7777OO8DOOZZZZZZZO88D8DDDDDDD88DDD8OO$$77$$$$OOO7ZZ$+?++++++++==++===
??IIIIIIIIIII777$$D88OOZOZO88DDNDDDDDDDD8DD88DD8Z$$$$$ZZOD8????+?++++=++++===+==
??II?IIIIIIII777$$8D8888OOO8DDDDDDDDD88888888D8OOZ$ZZZO88OO?????++++++++++=+====
?I??IIIIIII7I7777$$DD888O8O8D8DNDDDD888OOOOOO8D8OO$$8O8888I??????+++++++++=+=+==
??I??IIIIII777777$$ZD8DDD8888D888O888888OOZZZZ888OOZO8O88OII?????++++++++++++===
?????I?IIIIII77777$$DDDDD88DDD888888DDDDDOOZZO8D8O8O888887I??????+?+++++++++=+=+
?????IIIIIIIII77777$$DDDDDDDDDO88888DDDDDOOZ8OD8DDD88O88OII???????++??++++=+++++
?????I?IIIIII7777$7$$ZDNNNNNDDDD888888O88O8O88D8DNDND8DO$II?????+++?+++++++++=++
????I?II?IIIII777$$$$$ONNNNDN8DN888888DD8O8888D8DDDND88Z$II?I?????+??+++++++++++
???I??I?IIIIII77$7$$$$ZDNNNMNDDDDDDDDDDD888O8D88NNNDNNOZ$II??????++?+++++++=++++
????I?IIIIII7777777$$$Z8NMMNMDDDD8DDDDDD8888888DNNNNN8Z$$III??????+?++++?+++++++
?IIIIIIIIII77777$$$$$$Z88MMMNNDDDNDDNNDDDDDD8DNNNNMNOOZZ$IIIII????+?++?+++++++++
I?IIIIIII77777777$Z8DN8OO8NMMNMNNNNMNMDNNNDNNNNMNMD8OZZ$$O888Z???????++?++++++++
??IIIIII77I77777ZODNNN8OO88NMMMMMMNNMMMMMMMMMMMNNOOZZZZ$$DDNNDOZI??????++++?++++
IIIIIIIII77I777$ZONNNNDOOO888DNNMNMMMMMMMMMMNNDOOZZZZ$ZZ$8NNMD8Z$7I??????+++++++
?IIIIII7777$$Z8ZZONNNN8ZOZOOO888DDNNNNNNDD8OOOOOOZZZZ$ZZ$ONNNN8Z$$ND8O$??????+++
IIIII77777$ZZZZZOZ8MMMOOOOOOOOO888888OOZZOZZZZZZZZZ$$$$$ZZMMMM8O$$Z8NDOO????++++
II77777$$7ZZZZZZZZONMMOZOZZOOOOO88O8OZ$ZZZZZZ$ZZ$ZZZZZ$$ZZ8MMMOZZZ8NN8OOO???????
II777ODNOZ8DZZZZZZZOMN8OOOOOZZOZOO8OOOZZZ$ZZZZZ$$$ZZZZZZZO8DMDOZO8D8OOOOOZ??????
7I77OO8NOZZZ8OOOZOOZZOD88OOOZZZZZOOOOOZZZZZZZZ$ZZZZZZZZZZO8DNOO88888OOOOOOOZ????
777$OOO8D8OZZ88OZZZZZZZDD8OOOZZZZZOOOOOZZZ$ZZ$$ZZZZZZZZZOODN88D888O8OOOOOOOOI???
777$O8OO8888OO8DOOZOOZZZZD88OZZZZZZOOZZZZ$Z$ZZ$ZZZZOZOOOO8D8888O88OOO8O8888OZIII
7$O8DD8888888OO88OOZOOOZOZ8DOOZZZZZZZZZZZZZZ$ZZZZZOOO888888888888O8888DD8O88O$7I
OO888DDD888888OOO8OOZZOOOZZZD8OZZZZZZZZZZZZZZZZOO8888888888O888888DND8888DD888O8
88888888DND88888ZOO8OOZOOOOOZO8OZZZZZZZZZZZZOOO88888888888888888D888888DD8888888
OO8OOO8888DDNDD8888ZZZOOZZZZZZZ8OZZZZZZZZZOOO8888888DD888888DD8888O8DND888888888
OOOOOOO888888DDNNDD888OZZZOOZZZO88OZZZOOOOOO888888DD888DDND8888888DDD888888O8888
OOOO8O88O888888DDDDNDDDD88OZZZOOOZNNDD88O8888DDDDNN888DD8888888DDDD8888888888888
                                                                 Ellis
";
        /// <summary>
        /// Third block declared, but the first one Developers adds to its list, so it is the block
        /// returned when the random index is 0.
        /// </summary>
        private const string Quinn = @"
:::~::::::::::::::::::::::::::::::::::::::,:::::::::::,::::::::,::::,:,::,:,::::
:::::::~:::::::::::::::::::,:::::::::::::::::::::::::::::::::::::::,:,,:,::::::,
:::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::,::::,:::::::::,:
:::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::,,:::::::::::
:~~:::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::
::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::
::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::::
::~:::::::::::::::::::::::::::~::~::~::::::~::::::::::::::::::::::::::::::::::::
:::::::~:::::::::::::::::::::?+++?~:?I==~::+:~:=:~::::::::::::::::::::::::::::::
:::::::::::::::::::::::::::==$ZO7Z$+ZZZI77~$=+==~~::::::::::::::::::::::::::::::
~~:::::~:~:::::::::::::::+~IZOO$$$8ZZZOZ8$$Z$I$?$==+~:::::::::::::::::::::::::::
~~~~:~~~::::~:::::::~:~+~$ZZO8OOO8Z88OD8OOOOZOOOZI?Z=~+~::::::::::::::::::::::::
~~~~~~~~~~::~::::::~:~:7I8OD888O8OO88O8D888OOZOO8Z7$Z77+=:~:::::::::::::::::::::
~~~~~~~~~~~~:~:::=+++I78O88D88D8888Z8DZ8DO8D8OZO$OZZZI7?=~~,::::::::::::::::::::
~~~=~~~~~~~~~~~~~=~IO8OO8D8DDDDDDOD8O8DZ8DOD8O8DZ$ODO$7?++=~::::::::::::::::::::
=~~=~~~~~~~~~~==?ZOOO8ODDDDDNDD8OD8DDOOO$D8DD8DDDDOZOOIZZII++~~~::::::::::::::::
=~~~~~~~~~~~~=?$Z8O88DNDDDDNDND88DD888Z8Z8DDNNDDNDOODO8$$?=~::::::::::::::::::::
====~~=~~===I77OZO88DDDNNDDNNNNDD88D8DDO88DDDNNDDN8ODD8D7I=~~~:::::::::::::~::::
===========?O8OD888DDNNNNNNNNDNND8OO888DZ8DDDDDDD88888ODOI$+~~~~::::::~:::~:::::
===========?I$$ZODDDNDNDNNDNNDNDND8OO88OZ88O888DO$$$ZO8NDOO$~~~:~:~~::~~::::::::
=========~=?ZZ88DDDDD88DDDDDNNNDDDDDOZ7OZZ$$OZZ$IIIIII7DDD8Z$+=:~~:~::::~:~~:::~
==========+I?88DDND8OOOOO8DDDD8D88OOOOZZ$7II7III????+??I8DD8Z7==~::::~:~::~~::~:
=+========?$OO8DDNO$$$$$ZZOO88OOOOZZ$$777I??II?????++??IIO88Z$$==~~~~~~:~~:::~:~
====+====?+$O888DO$7$7$7$$$Z$ZZZZZZ$77II?????????+++?????IO8O$$I?~~:~:~~~~:~~~~:
++=+=====+?888888$7$7777777777$$$$$77I?????I???????++?+???IZOZ$$=~~~~:~~~~~~~~~:
++=+=====+OZ8OD8Z77777777777777$777IIIII???????+++?+++++???77777I=~~~~~~~~~~~~~~
+++++=+=+ZZZOOOO$$777777$$7$777777777IIII?????++??++++++++?IZ77I7=~~~~~~~~~~~~~~
++++++==+IZ8OO8Z$$7$777$7$$$7$7777777III????+??++++++++?++?II$$??+=~~~~~~~~~~~~~
+++++++=+?ZOOOO$$$$7$7$$$$$$$777777IIIIII????+?+++=++?+++++?7+$7??~~=~~~~~~~~~~~
+++++++++$OOOZOOZ$$7$$$$$$$$$7$$7777IIII?????+++++++++++?++?I77+?=+~~~~~~~~~~~~~
+++++++++OO8OOO8Z$$$$$$$$$$$$$777777III?III????+?+++++++++++?$I$?==~~~~~~~~~~~~~
+++++++++$888888O$$$$$$$$$$$$777777II7IIII?I??+??+++++++++++?Z7+I?+==~~~~~~~~=~~
+++++++++O8O888DO$$$$$$$$7777777777IIII7IIIII???+++++++++++??Z87?7=~~~~=~~~~~~~~
+++?++++=$888DDDOZ$$$$7$$77$$$77777I7I7II77IIII??+?++?+??+?+?7O$7I?=~~~~=~~=~~~~
+?+++++++$8Z8DDDOZ$$7777777777$77777III7777I7II???I??III77I+?I8$777=~~~~~~~~~~~=
++?++++++7O8DDNNZZ$$$$$$77777777777$7I777$7$$77II7$7$$ZZ$$Z7II88$II?~~=~~=~=~~=~
++??++++??O8DDNNZZ$O8888888OZZZ$$$$$777$$$$$$ZO8D8DD8Z7I?IIII?8OZ77?===~~==~~~~~
??+++?+++?OD8DNN$$O88DDDDNNNNDDD8OOOZ$$$$77$ZZZO8OZ$$7I7II?II?I8Z$7I==~====~~=~=
+??++++++7O88DNDZ$OOO8OOOOOOO8D888DD8Z$7I??I$OZZ888ND88D87$????88$II=========~==
???+??++IIODD8N8ZZZO8NDNMNMNNND8DDND8Z$I???I?$ZO8ZDDNDOI$8ZI?+?88$ZI=====~===~==
??+????+?$8DODNO$ZZODNN8DNNNNODNND8DO$77?I??7$$OOOZZ8$I$$77???+7DOO$=======~~===
????+?+??Z8D8NNZ$$ZO8OD888888888888OZ$7II?I??7Z$$$$ZZZ$O7I?????7Z$OZI~==========
??+++++?+IOD8NNO$$ZZZZOOOOOOOO8888Z$Z$7II?????7$$77IIII??I??+??OOZZZ?=+=========
???++??+?+?8DNN8Z$$$ZOO88888OOOOZOZZZ$7III?????I7777??I??I???+?DOZZI============
??+??+++?+I88DNDZ$$$$ZOOOOZZZZZZZZZZZ$$II?????I??III???????+++?Z$$7+============
??++++++?+7O8OO88Z$$$ZZZZZZZZ$$$ZOOZZ777III??I???I???????+++??IOZZ$=============
????+??+++I$ZOODDZZZZ$$$$$$$$$ZO8OZZ$777II?IIIIIII???+????+???$O7II+============
?+?+?+??????Z88ODOZZZZZZ$$Z$ZZO8DZ$$ZZ$7I????I?I77I?????+????IO8O7+++===========
????????+I??I8OODDZOZOZZZZZZZO8OOZO888OZ$7I7I7??7$7II????????7DO??=============+
???????+???+??888D8ZOOZOZZZOZZODD8DNNN888ZOOO8$7II7II????????Z8ZI+==============
??????????+I???8DNNOOZOOOZZOZOOZOODDDDD8OZZOZ$7IIIIIII???????$87++=============+
???????????????IZDN8OOOOOZZZZZZZOO88DD8O88ZZZ$Z$7II?I???????IO$+=======+========
??????????????I?Z8N8OOZZZZZZZZZOOOO88OZZZ8OZ7ZZ$$$7II?????II7Z$?+=+====+===+=+++
?I???????????????78D8OOZZOZZOO8ZOO888OZOO8Z$$$$ZZ77$$II????I7++=+=+=+++=+=++=+==
I?IIIIII?I????????7NOOOOOOZ8O8888OOOZZ$ZZZZ777I7$Z777I7II?I$O+++++++++++++=+++++
IIIIIIIII??II???I?I?8OOOOOOO8D88888D8888Z$$ZZZ$77$ZZZ$$II777?+++++++++++++++++++
IIIIIIIIIIIIII??IIIIIOO88O8888DNNNNNNNDD88O888O88DOOZ$7I777I+++++++++++++++=++++
IIIIIIIIIIIIIIIIIII??O88OOOD8DDD8888OOOOOOZZ$7$Z77$OOZ7I777O+?++++++++++++++++?+
IIIIII7IIIII7IIIIIIII7888888888OOOOOOOZZ$$777I7777I77$7$$$7I?++?++++++?+++++++++
II7I7I7II777II77I?IIIIO8888888O8O888888D888OO$$77I7777$$$$7I?+++?++++++?+++++++?
III777I7I7II7I77IIIIII788D8888888O88D8888O8OZZ$77777777$Z77IND?????++++??++++?++
777I777II7II7777IIII7II78DD88888888DD8D888ZZ$$$$777IIII77$77IDND??+?????++?+?++?
777I7I77777777I7I7II777N8888888O88888OOZOZZ$77777III7I7Z7I7IIINNMDN8I??????++???
7777777777777I77777DMNNMOOD888OOOOO888OOZOZZ$7$77I7I77Z7I7IIIIDNNNDDNNND$+++????
777777777777777DNDMMNMMZOOO8D8888O8O888OOZZZ$$77$77$Z$777I7III$NNNMNNNNNNNNNI???
777777777$77NMNMMNMNNNOZZOO888D8OO8OZ888OOOZZ$$7$7$$$77777IIII7NNNMNNNNNNNNNNNNN
77777$77$NNNNNMMNMMNMM$ZZOOOO8D8888888O88OOZZ$$ZZ$$Z$77777IIII7DNNNMNNNNMNNNNNNN
7777$DNNNMMMMMNNMMMNMN$ZZOOOOO8NDD88888888OOOZZOZZ$$$7777II7I7$DNNMMMNNNNNNNNNNN
$DDDNMMMMMMMMMMNMMMMMN$ZZZOOOOO8DDDD8D888888OZOZ$Z$777777IIII$ODNNNMNNNNNNMNNNNN
NNMMNMMMMMMMMMNMMMMMMNZZZZOOOOOO88DDDDDD8888OOO$Z$$7$7777III7$ODMNMMNNNNNNNNNNNN
MMMMMMMMMMMMMMMMMMMMMN8ZZZOO8OOOOO888D8D888OOOZ$777$7I777II77Z8NMMNMNNMNNNNMNNNN
MMNMMMMMMMMMMMMMMMMMMMDOOZZOOOOOOOOOOOOOOOZZZ$$777$7I77IIII7ZOONNMMMNNNNNMNNNMNN
MMMMMMMMMMMMMMMNMMMNMMDOZZZZZOOOOZOZZZOOZZZ$$$7777777IIII77$ZO8NMNMMNNNMMNNNNNMN
MMMNMMMMMMMNMMNMMNMMMMM8OOZZZZO8OOOZZZ$ZZZZ$$Z77777IIII777$$ZOOMMMMNNNNNMNNMNNNM
MMMMMMMMMMMMMMMMMMMMMMMDOOZZ$$$ZOOZZO$$$$$$$7$77777III777$$$ZONMMMMNNNMNNNNMNNMN
MMMMMMMMMMNMMMMMMMMMMNMMOZZZZ$ZZZZZZZZ$$$777777777III7$7$$$ZZ8MMMMMMNNMNNMNMMNMM
NMMMMMMMMMMMMMMMMMMMMMMMMZ$$$Z$$$$Z$Z$$$7$77$777I7II7$7$$777ZNMMMNNMNNMMNNNNMMNM
NMMMMMMMMMMMNMMMMMMMMMMMMN$$$$$$7777$$$$77777777II77$$$$777ZNMMMMMNMMNMMNMMNMMNM
MMMMMMMMMMMMNMMMMMMMMMMMMMMZ$7$7777777$$Z7777I77II7777777$$NMMMMMNMMMNMMMMMMMMNM
                                                                 Quinn
";
        /// <summary>
        /// Each read picks one of the three constants with equal chance and returns the whole
        /// block, including its leading and trailing newline. The result is never null, because
        /// every list entry is a non-null constant.
        /// </summary>
        public string Developers
        {
            get
            {
                // The list is rebuilt on every get. Its insertion order, not the order the
                // constants are declared in, decides which index maps to which block.
                var dev = new List<string>();
                dev.Add(Quinn);
                dev.Add(Ellis);
                dev.Add(Rowan);
                // The generator lives only for this read, so the class keeps no random state
                // between reads.
                Random r = new Random();
                // Next's upper bound is exclusive, so with three entries ix is 0, 1 or 2. Using
                // dev.Count rather than a literal keeps the range right if an Add above is removed
                // or another is added. For example, with four entries the range would become 0 to
                // 3 without further edits.
                int ix = r.Next(0, dev.Count);
                // The index cannot go out of range, because ix was drawn below the Count of this
                // same list.
                return dev[ix];
            }
        }
        /// <summary>
        /// Returns as soon as the worker thread has started, and the tones then play without
        /// blocking the caller. Each call starts its own thread. The Thread object is held only in
        /// a local, so the caller has no handle to wait on or stop it. Two calls in a row give two
        /// threads running PlayTheme at once.
        /// </summary>
        public void Play()
        {
            // A Thread created this way is a foreground thread by default. The process therefore
            // keeps running until PlayTheme finishes, about 23.9 seconds of tones and pauses, even
            // after the rest of the program is done. Setting IsBackground to true would let the
            // process exit mid-sequence instead.
            Thread t = new Thread(new System.Threading.ThreadStart(PlayTheme));
            // An exception thrown inside PlayTheme is unhandled on this worker thread and ends the
            // process; it does not reach Play's caller. One example is the
            // PlatformNotSupportedException that Console.Beep with arguments raises outside
            // Windows.
            t.Start();
        }

        /// <summary>
        /// Calls Console.Beep(frequency in hertz, duration in milliseconds) in a fixed order. Each
        /// call blocks until its tone ends, so the call order is the playback order and the
        /// durations add up directly. The sections total 4000 + 4000 + 2750 + 2000 + 3125 + 2750 +
        /// 2000 + 3250 = 23875 ms, before per-call overhead. Every frequency lies between 261 and
        /// 880, inside the 37 to 32767 range Console.Beep accepts, so no call fails on its
        /// arguments.
        /// </summary>
        private void PlayTheme()
        {
            // First section: nine tones totalling 4000 ms (3 × 500 + 350 + 150 + 500 + 350 + 150 +
            // 1000). Durations alone set the timing, so lengthening any one tone delays every
            // later tone by the same amount.
            Console.Beep(440, 500);
            Console.Beep(440, 500);
            Console.Beep(440, 500);
            Console.Beep(349, 350);
            Console.Beep(523, 150);
            Console.Beep(440, 500);
            Console.Beep(349, 350);
            Console.Beep(523, 150);
            Console.Beep(440, 1000);
            // Second section reuses the first section's exact duration pattern with different
            // frequencies, so it also lasts 4000 ms.
            Console.Beep(659, 500);
            Console.Beep(659, 500);
            Console.Beep(659, 500);
            Console.Beep(698, 350);
            Console.Beep(523, 150);
            Console.Beep(415, 500);
            Console.Beep(349, 350);
            Console.Beep(523, 150);
            Console.Beep(440, 1000);
            // Nine tones totalling 2500 ms (500 + 350 + 150 + 500 + 250 + 250 + 125 + 125 + 250),
            // plus the 250 ms pause below. This block is repeated unchanged from the second group
            // that starts at 880, so an edit meant for both must be made in both places.
            Console.Beep(880, 500);
            Console.Beep(440, 350);
            Console.Beep(440, 150);
            Console.Beep(880, 500);
            Console.Beep(830, 250);
            Console.Beep(784, 250);
            Console.Beep(740, 125);
            Console.Beep(698, 125);
            Console.Beep(740, 250);
            // Console.Beep has no rest value, so a gap of silence has to come from blocking the
            // thread. The Sleep blocks only the worker thread started by Play, and the caller
            // keeps running.
            Thread.Sleep(250);

            // Seven tones totalling 1750 ms (250 + 500 + 250 + 250 + 125 + 125 + 250), plus a 250
            // ms pause, for 2000 ms. The same block, frequencies and durations alike, appears
            // again after the repeated nine-tone block.
            Console.Beep(455, 250);
            Console.Beep(622, 500);
            Console.Beep(587, 250);
            Console.Beep(554, 250);
            Console.Beep(523, 125);
            Console.Beep(466, 125);
            Console.Beep(523, 250);
            Thread.Sleep(250);

            // Eight tones totalling 3125 ms (125 + 500 + 375 + 125 + 500 + 375 + 125 + 1000),
            // ending on a 1000 ms tone. The final section has the same shape but a 250 ms first
            // tone and different frequencies in four places, so the two are not copies.
            Console.Beep(349, 125);
            Console.Beep(415, 500);
            Console.Beep(349, 375);
            Console.Beep(440, 125);
            Console.Beep(523, 500);
            Console.Beep(440, 375);
            Console.Beep(523, 125);
            Console.Beep(659, 1000);

            // Exact repeat of the earlier nine-tone block and its pause, 2750 ms in all.
            Console.Beep(880, 500);
            Console.Beep(440, 350);
            Console.Beep(440, 150);
            Console.Beep(880, 500);
            Console.Beep(830, 250);
            Console.Beep(784, 250);
            Console.Beep(740, 125);
            Console.Beep(698, 125);
            Console.Beep(740, 250);
            Thread.Sleep(250);

            // Exact repeat of the earlier seven-tone block and its pause, 2000 ms in all.
            Console.Beep(455, 250);
            Console.Beep(622, 500);
            Console.Beep(587, 250);
            Console.Beep(554, 250);
            Console.Beep(523, 125);
            Console.Beep(466, 125);
            Console.Beep(523, 250);
            Thread.Sleep(250);

            // Final section: eight tones totalling 3250 ms (250 + 500 + 375 + 125 + 500 + 375 +
            // 125 + 1000). After the last tone the method returns and the worker thread ends. If
            // no other foreground thread remains, the process can then exit.
            Console.Beep(349, 250);
            Console.Beep(415, 500);
            Console.Beep(349, 375);
            Console.Beep(523, 125);
            Console.Beep(440, 500);
            Console.Beep(349, 375);
            // 261 is the lowest frequency in the sequence. It still lies well above the 37 lower
            // limit of Console.Beep.
            Console.Beep(261, 125);
            Console.Beep(440, 1000);



        }

    }
}
