#!/bin/bash
# Builds obj/Resource.designer.cs (class WelriVo.Resource) from Resources/ with aapt; file names keep their case.
set -e
cd "$(dirname "$0")"
rm -rf obj/res-copy obj/gen && mkdir -p obj/gen
for f in Resources/*/*; do d=obj/res-copy/${f#Resources/}; d=${d%/*}; mkdir -p $d; cp $f $d/$(basename ${f,,}); done
aapt package -m --auto-add-overlay -J obj/gen -S obj/res-copy -S ../stubs/Android/res -M Properties/AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk
case=$(for f in Resources/{layout,menu,drawable}/*; do n=${f##*/}; n=${n%%.*}; d=${f#*/}; echo "/ class ${d%/*} /,/}/s/ int ${n,,}=/ int $n=/"; done)
{ echo 'namespace WelriVo { public partial class Resource {'
sed -n '/^    public static final class \(id\|layout\|string\|menu\|drawable\) {/,/^    }/p' obj/gen/welrivo/app/R.java | sed -e "$case" \
 -e 's/public static final class \(.\)/public static class \u\1/; s/public static final int \(\w*\)=\(\w*\);/public const int \1 = \2;/'
echo '} }'; } > obj/gen/R.cs
cmp -s obj/gen/R.cs obj/Resource.designer.cs || cp obj/gen/R.cs obj/Resource.designer.cs
